using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using LantaVia.ViewModels;
using LantaVia.Views.CorePages.CourseDetails;

namespace LantaVia.Popups;

/// <summary>
/// Shows the expiry extension status of one expired video and, while a request is still allowed,
/// a reason form that sends the request. The status is fetched again after a request is sent, so
/// the server's reply on the request shows in the status view.
/// </summary>
public partial class RequestVideoAccessPopup : Popup
{
    private readonly CourseDetailsViewModel viewModel;
    private readonly string itemId;
    private readonly ILogger<CourseDetails> logger;

    public RequestVideoAccessPopup(CourseDetailsViewModel viewModel, string itemId, ILogger<CourseDetails> logger)
    {
        InitializeComponent();
        this.viewModel = viewModel;
        this.itemId = itemId;
        this.logger = logger;
        BindingContext = viewModel;
    }

    private void CloseButtonClicked(object? sender, EventArgs e)
    {
        Close();
    }

    private async void OnSubmitClicked(object? sender, EventArgs e)
    {
        try
        {
            // A refused request is shown by the view model; only a sent one clears the form.
            if (await viewModel.RequestExtensionForExpiredCourseItem(itemId, reasonEntry.Text ?? ""))
            {
                reasonEntry.Text = "";
                await viewModel.GetCourseExpiry(itemId);
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, ": while requesting video access");
        }
    }
}
