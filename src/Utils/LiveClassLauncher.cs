/*
 * Starts the external live-class program and hands it the session details through a named pipe
 * instead of command-line arguments. LaunchLiveClass picks a machine identifier and kills any
 * running live-class process. It then replaces the pipe server, also stopping one left by another
 * launcher instance through the static field. Finally it starts the program and waits on
 * ProgramVisibilityDetector before timing the launch. The finalizer stops this instance's server
 * when it is collected.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using LantaVia.Constants;
using LantaVia.Storage;
namespace LantaVia.Utils;
public class LiveClassLauncher
{
    private ServerLogger _errorLogReporter;
    private Microsoft.Extensions.Logging.ILogger _logger;
    private ISmallDataStorage _storage;
    private UniqueIdHelper _uniqueIdHelper;
    private ProcessLauncher _launcher;
    private NamedPipeServer _pipeServer;
    private static NamedPipeServer _lastPipeServer; // each page makes its own launcher; the previous one's server must not answer the next app
    private Task _launcherTask;
    public LiveClassLauncher(ServerLogger errorLogReporter, Microsoft.Extensions.Logging.ILogger logger , ISmallDataStorage storage, UniqueIdHelper uniqueIdHelper)
    {
        _errorLogReporter = errorLogReporter;
        _logger = logger;
        _storage = storage;
        _uniqueIdHelper = uniqueIdHelper;
    }
    /// <summary>
    /// Matches the exact process name, whereas ForceQuitLiveClass and LaunchLiveClass match any
    /// name that contains it.
    /// </summary>
    public static Task<bool> IsLiveClassRunning()
    {
        var isStarted = Process.GetProcessesByName(AppConstants.LIVE_CLASS_NAME).Length > 0;
        return Task.FromResult(isStarted);
    }
    ~LiveClassLauncher()
    {
        if(_pipeServer != null)
        _pipeServer.StopServer();
    }
    /// <summary>
    /// Only the first matching process is killed; failures are logged at debug level and not
    /// rethrown.
    /// </summary>
    void ForceQuitLiveClass()
    {
        try{
            var processes = Process.GetProcesses();
            var liveClassLaunchers = processes.Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME)).ToArray();
            if(liveClassLaunchers.Length > 0)
            {
                var supportProcess = liveClassLaunchers.First();
                supportProcess.Kill();
                _logger.LogDebug($"Killed process: {supportProcess.ProcessName} (ID: {supportProcess.Id})");
            }
            else
            {
                _logger.LogDebug("No Process found to kill");
            }
        }catch(Exception e){
            _logger.LogDebug(e, "error killing the process");
        }
    }
    public async Task<bool> LaunchLiveClass(String liveClassId, String token, String orgId, String userId, String phoneNumber, String nameOfUser)
    {
        var allProcesses = Process.GetProcesses();
        var liveClassLaunchers = allProcesses.Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME)).ToArray();
        var isStarted = liveClassLaunchers.Any(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME));
        // Fallback order is motherboard serial, then processor id, then getUUIDInLast, chosen by
        // flags read from storage; the chosen value becomes the fifth field of the starting
        // argument.
        string? uniqueMachineId = "";
        if(await _storage.doesMoterboardIdWork()){
            uniqueMachineId = _uniqueIdHelper.GetMotherboardSerialNumber();
        }
        else if(await _storage.doesProcessorIdWork())
        {
            uniqueMachineId = _uniqueIdHelper.GetProcessorId();
        }
        else
        {
            uniqueMachineId = await _uniqueIdHelper.getUUIDInLast(_storage);
        }
        if (isStarted)
        {
            ForceQuitLiveClass();
        }
        // Because the field is cleared here, the block below creates a fresh server for every
        // launch.
        if(_pipeServer != null)
        {
            _pipeServer.StopServer();
            _pipeServer = null;
        }
        string appBasePath = AppDomain.CurrentDomain.BaseDirectory;
        string workingDir = Path.Combine(appBasePath, "LiveClasses");
        try
        {
            _launcher = new ProcessLauncher();
            var startInfo = new ProcessStartInfo("LiveClasses/"+ AppConstants.LIVE_CLASS_NAME +".exe");
            startInfo.WorkingDirectory = workingDir;
            // Seven fields joined by '|#|#|' in the order class id, token, org, user, machine id,
            // phone, name; a field containing that separator would shift every later field.
            var startingArgument = liveClassId + "|#|#|" + token + "|#|#|" + orgId + "|#|#|" + userId + "|#|#|" + uniqueMachineId + "|#|#|" + phoneNumber + "|#|#|" + nameOfUser;
            if(_pipeServer == null){
                _lastPipeServer?.StopServer();
                _pipeServer = _lastPipeServer = new NamedPipeServer("LiveClasses");
                // The server starts in the background holding the argument before the process is
                // started, and startInfo carries no Arguments.
                _launcherTask = Task.Run(() => _pipeServer.StartServerAsync(startingArgument));
            }

            var timeToStart = DateTime.Now;
            await ProgramVisibilityDetector.DetectVisiblity(Process.Start(startInfo));
            // The elapsed time covers both the start and the visibility wait; above 40 seconds it
            // is logged and reported to the server, but the launch still returns true.
            var totalSecondsTaken = (DateTime.Now - timeToStart).TotalSeconds;
            if(totalSecondsTaken > 40)
            {
                _logger.LogWarning($"LiveClasses took more than 10 seconds to launch. Took: {totalSecondsTaken} seconds");
                await _errorLogReporter.LogError("Performance issue", "LiveClasses", $"LiveClasses took {totalSecondsTaken} seconds");
            }
            return true;
        }
        catch(Exception ex)
        {
            // Any failure, including the program failing to start, is reported to the server and
            // logged, and the caller gets false.
            await _errorLogReporter.LogError("error on LaunchLiveClass:LiveClassLauncher.cs", ex.Message, ex?.StackTrace?.ToString() ?? "No stack trace generated");
            _logger.LogCritical(ex,"critical error while opening live class");
            return false;
        }
    }
}
