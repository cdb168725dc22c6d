using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using LantaVia.Constants;

namespace LantaVia.Utils;

public class CustomWindow
    : Microsoft.Maui.Controls.Window
{
    public CustomWindow(Microsoft.Maui.Controls.Page page)
        : base(page)
    {
    }

    /// <summary>
    /// The handler can change more than once. Unsubscribing before subscribing keeps a single
    /// Closed handler attached.
    /// </summary>
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        if (this.Handler != null && this.Handler.PlatformView != null)
        {
            // Set up the custom close logic here
            var window = this.Handler.PlatformView as Microsoft.UI.Xaml.Window;
            if (window != null)
            {
                // Subscribe to the window's events
                window.Closed -= OnWindowClosing;
                window.Closed += OnWindowClosing;
            }
        }
    }

    private void OnWindowClosing(object sender, WindowEventArgs e)
    {
        // The pair leaves Handled false, so the close goes ahead.
        e.Handled = true;
        e.Handled = false;
        // Now close the application
        if (Microsoft.Maui.Controls.Application.Current != null)
        {
            // Helper processes are ended before Quit so they do not outlive the app.
            CloseChildProcesses();
            Microsoft.Maui.Controls.Application.Current.Quit();
        }
    }

    /// <summary>
    /// Any failure, such as a process already gone or access denied, is swallowed; a viewer or player
    /// that cannot be killed does not stop the others or the live-class kill.
    /// </summary>
    public void CloseChildProcesses()
    {
        try
        {
            // PdfiumViewer
            var pdfiumViewerProcesses = System.Diagnostics.Process.GetProcessesByName(AppConstants.VIEWER_NAME);
            if (pdfiumViewerProcesses.Length > 0)
            {
                foreach (var process in pdfiumViewerProcesses)
                {
                    // Viewer processes are not awaited after Kill.
                    try { process.Kill(); } catch { /* ignore */ }
                }
            }

            // Player
            var mettsProcesses = System.Diagnostics.Process.GetProcessesByName(AppConstants.PLAYER_NAME);
            if (mettsProcesses.Length > 0)
            {
                foreach (var process in mettsProcesses)
                {
                    // Each player process is waited on until it has exited.
                    try { process.Kill(); process.WaitForExit(); } catch { /* ignore */ }
                }
            }

            // Live_class
            var liveClassProcess = System.Diagnostics.Process.GetProcesses()
                .Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME)).ToArray();
            if (liveClassProcess.Length > 0)
            {
                liveClassProcess.First().Kill();
            }
        }
        catch (Exception)
        {

        }
    }
}
