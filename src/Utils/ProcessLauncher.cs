using System.Diagnostics;

namespace LantaVia.Utils;

/// <summary>
/// Starts an outside program with its arguments.
/// </summary>
public class ProcessLauncher
{
    public Process? StartProcess(string fileName, string arguments)
    {
        return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
    }
}

/// <summary>
/// Waits for a started program to show its window.
/// </summary>
public static class ProgramVisibilityDetector
{
    /// <summary>
    /// Returns once the main window is shown, the program has exited or the timeout has passed. Off
    /// Windows a process has no window handle, so a started program counts as shown.
    /// </summary>
    public static async Task DetectVisiblity(Process? process, int timeoutSeconds = 60)
    {
        if (process is null || !OperatingSystem.IsWindows())
            return;
        var end = DateTime.Now.AddSeconds(timeoutSeconds);
        while (DateTime.Now < end && !process.HasExited)
        {
            process.Refresh();
            if (process.MainWindowHandle != IntPtr.Zero)
                return;
            await Task.Delay(250);
        }
    }
}
