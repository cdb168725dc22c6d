using System.Diagnostics;
using Microsoft.Extensions.Logging;
using LantaVia.Constants;
using LantaVia.Storage;
using LantaVia.ViewModels;
using LantaVia.Views.CorePages.CourseDetails;

namespace LantaVia.Utils;

/// <summary>
/// Starts the video player for a downloaded course item and hands it the video's details through
/// the "player" named pipe, the way LiveClassLauncher starts the live-class app.
/// </summary>
public class PlayerLauncher
{
    private readonly ISmallDataStorage _storage;
    private readonly ILogger<CourseDetails> _logger;
    private readonly CourseDetailsViewModel _errorLogReporter;
    private readonly UniqueIdHelper _uniqueIdHelper;
    private ProcessLauncher _launcher;
    private NamedPipeServer? _pipeServer;
    private Task _launcherTask;

    public PlayerLauncher(ISmallDataStorage storage, ILogger<CourseDetails> logger, CourseDetailsViewModel viewModel, UniqueIdHelper uniqueIdHelper)
    {
        _storage = storage;
        _logger = logger;
        _errorLogReporter = viewModel;
        _uniqueIdHelper = uniqueIdHelper;
    }

    /// <summary>
    /// The finalizer stops any pipe server still running when the launcher is collected.
    /// </summary>
    ~PlayerLauncher()
    {
        if (_pipeServer != null)
            _pipeServer.StopServer();
    }

    /// <summary>
    /// True when the extracted folder of the item, LorveRixExtracted/&lt;phone&gt;/&lt;course&gt;/&lt;item&gt;,
    /// holds at least one file.
    /// </summary>
    public static bool DoThisPathExist(string itemId, string courseId, string phoneNumber)
    {
        string extractedPath = Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, phoneNumber, courseId, itemId);
        return Directory.Exists(extractedPath) && Directory.EnumerateFiles(extractedPath).Any();
    }

    public static bool IsPlayerRunning()
    {
        return Process.GetProcessesByName(AppConstants.PLAYER_NAME).Length > 0;
    }

    public static Task<bool> IsStudyMaterialOpen()
    {
        return Task.FromResult(Process.GetProcessesByName(AppConstants.VIEWER_NAME).Length > 0);
    }

    void ForceQuitPlayer()
    {
        try
        {
            foreach (var process in Process.GetProcessesByName(AppConstants.PLAYER_NAME))
            {
                process.Kill();
                _logger.LogDebug($"Killed process: {process.ProcessName} (ID: {process.Id})");
            }
        }
        catch (Exception e)
        {
            _logger.LogDebug(e, "error killing the player process");
        }
    }

    /// <summary>
    /// Picks a machine id in order: motherboard serial, then processor id, then a stored UUID. A
    /// player already running is closed, so the new video replaces the one it shows (the caller has
    /// already stored the new video as the one playing).
    /// </summary>
    public async Task LaunchPlayerWithVideo(string videoId, string itemId, string token, string courseId, string mobile)
    {
        string? uniqueMachineId = "";
        if (await _storage.doesMoterboardIdWork())
        {
            uniqueMachineId = _uniqueIdHelper.GetMotherboardSerialNumber();
        }
        else if (await _storage.doesProcessorIdWork())
        {
            uniqueMachineId = _uniqueIdHelper.GetProcessorId();
        }
        else
        {
            uniqueMachineId = await _uniqueIdHelper.getUUIDInLast(_storage);
        }
        if (IsPlayerRunning())
        {
            ForceQuitPlayer();
        }
        if (_pipeServer != null)
        {
            _pipeServer.StopServer();
            _pipeServer = null;
        }
        string applicationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Player", $"{AppConstants.PLAYER_NAME}.exe");
        try
        {
            _launcher = new ProcessLauncher();
            // Fields are joined with "|#|#|", as for the live-class app.
            var startingArgument = videoId + "|#|#|" + itemId + "|#|#|" + token + "|#|#|" + courseId + "|#|#|" + uniqueMachineId + "|#|#|" + mobile;
            // The pipe server starts before the process, so the player can connect right away.
            _pipeServer = new NamedPipeServer("player");
            _launcherTask = Task.Run(() => _pipeServer.StartServerAsync(startingArgument));

            await ProgramVisibilityDetector.DetectVisiblity(_launcher.StartProcess(applicationPath, ""));
        }
        catch (Exception ex)
        {
            await _errorLogReporter.sendErrorEvents("error on LaunchPlayerWithVideo:PlayerLauncher.cs", ex?.StackTrace?.ToString() ?? "No stack trace generated", ex.Message);
            _logger.LogCritical(ex, "critical error while opening the player");
        }
    }
}
