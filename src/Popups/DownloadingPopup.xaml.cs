using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using LantaVia.ApiService;
using LantaVia.ViewModels;

namespace LantaVia.Popups;

/// <summary>
/// Shows the progress of the current download. Its buttons send "pause", "resume" and "cancelled"
/// as a DownloadCompleteMessage; the course page acts on them and closes this popup when the
/// download completes or is cancelled.
/// </summary>
public partial class DownloadingPopup : Popup
{
    public DownloadingPopup(CourseDetailsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    private void OnPauseClicked(object? sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new DownloadCompleteMessage { message = "pause" });
    }

    private void OnResumeClicked(object? sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new DownloadCompleteMessage { message = "resume" });
    }

    private void OnCancelClicked(object? sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new DownloadCompleteMessage { message = "cancelled" });
    }
}
