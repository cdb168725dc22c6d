/*
 * Extends a WinUI window so callers can set its Win32 display affinity, which controls how the
 * window's contents appear to screen capture. It gets the window's native handle through
 * WindowNative and passes a mapped affinity value to SetWindowDisplayAffinity in user32.
 */
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace LantaVia.Utils;

public static class AffinityHelper
{
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowDisplayAffinity(
        nint hwnd,
        uint dwAffinity
    );

    private const uint WDA_NONE = 0x00000000;
    private const uint WDA_MONITOR = 0x00000001;
    private const uint WDA_EXCLUDEFROMCAPTURE = 0x00000011;

    public static void SetDisplayAffinity(
        this Microsoft.UI.Xaml.Window window,
        DisplayAffinityType affinityType
    )
    {
        var hwnd = GetWindowHandle(window);
        // A zero handle ends the call with no effect.
        if (hwnd == IntPtr.Zero)
        {
            return;
        }

        // Any enum value outside the three named cases falls back to WDA_NONE.
        uint affinity = affinityType switch
        {
            DisplayAffinityType.None => WDA_NONE,
            DisplayAffinityType.Monitor => WDA_MONITOR,
            DisplayAffinityType.ExcludeFromCapture => WDA_EXCLUDEFROMCAPTURE,
            _ => WDA_NONE,
        };

        // The Boolean result is not checked, so a failure is not reported to the caller.
        SetWindowDisplayAffinity(hwnd, affinity);
    }

    private static nint GetWindowHandle(Microsoft.UI.Xaml.Window window)
    {
        return WindowNative.GetWindowHandle(window);
    }
}
