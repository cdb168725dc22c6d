// Part of the stand-in for the Windows host (src/WinUI): shows the CommunityToolkit.Maui popups and answers the
// WindowsAPICodePack file dialog, through the hooks of their stand-ins in stubs/Packages.
using System.Text;
using CommunityToolkit.Maui.Views;
using WindowsAPICodePack.Dialogs;

namespace LantaVia.Host;

public sealed partial class HeadlessApp
{
    // The content of each open popup, oldest first, with a title.
    IEnumerable<(string, Element)> PopupRoots => PopupHost.Open.Where(p => p.Content != null).Select(p => ("popup " + p.GetType().FullName, (Element)p.Content!));

    void HookPackages()
    {
        PopupHost.Shown += OnPopupShown;
        PopupHost.Closed += OnPopupClosed;
        CommonOpenFileDialog.Answer = d => FilePicks.Ask((d.IsFolderPicker ? "choose a folder" : "open a file")
            + (d.Filters.Count > 0 ? $" ({string.Join(", ", d.Filters.Select(f => f.DisplayName))})" : ""));
    }

    void UnhookPackages()
    {
        PopupHost.Shown -= OnPopupShown;
        PopupHost.Closed -= OnPopupClosed;
        CommonOpenFileDialog.Answer = null;
        foreach (var popup in PopupHost.Open.ToList()) popup.Close(); // the popup list outlives the app
    }

    void OnPopupShown(Popup p)
    {
        Attach(p);
        Attach(p.Content);
        var sb = new StringBuilder("[shown] ");
        if (Screen().LastOrDefault(s => s.Root == p.Content) is { } s) ShowSection(s, sb);
        Console.Write(sb);
    }

    static void OnPopupClosed(Popup p) => Console.WriteLine($"[popup] closed {p.GetType().FullName}");

    // A tap outside the top popup: closes it if it allows that.
    public bool DismissTopPopup() => PopupHost.Open.LastOrDefault() is { } p && PopupHost.TapOutside(p);
}
