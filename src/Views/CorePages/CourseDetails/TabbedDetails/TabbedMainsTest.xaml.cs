/*
 * Fetches an external token for the bound course and, on success, points the web view at the URL
 * from the user info container; otherwise it shows a placeholder. The fetch runs once the binding
 * context is a CourseDetailsViewModel with a non-null course detail.
 */
using Microsoft.Extensions.DependencyInjection;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages.CourseDetails.TabbedDetails;

public partial class TabbedMainsTest : ContentView
{
	private readonly MainTestViewModel viewModel;
    private readonly IUserInfoContainer infoContainer;
    private bool hasLoadedData = false;


    public TabbedMainsTest()
	{
		InitializeComponent();
        // Services come from the running app because the parameterless constructor receives no
        // injected dependencies; this throws if no handler or context exists yet.
        var services = Application.Current?.Handler?.MauiContext?.Services
                       ?? throw new InvalidOperationException("MauiContext services are not available.");

        viewModel = services.GetRequiredService<MainTestViewModel>();
        infoContainer = services.GetRequiredService<IUserInfoContainer>();

        BindingContextChanged += TabbedMainsTest_BindingContextChanged;
    }

    private async void TabbedMainsTest_BindingContextChanged(object? sender, EventArgs e)
    {
        if (!hasLoadedData)
        {
            // This pattern variable shadows the field, so the call below uses this.viewModel to
            // pass the field.
            if (BindingContext is CourseDetailsViewModel viewModel
                && viewModel.CourseDetail is not null)
            {
                await FetchExternalAtAsync(this.viewModel, infoContainer, viewModel);
            }
        }
    }

    private async Task FetchExternalAtAsync(MainTestViewModel viewModel, IUserInfoContainer infoContainer,
        CourseDetailsViewModel vm)
    {
        try
        {
            if (await viewModel.FetchExternalToken(vm.CourseDetail.Id))
            {
                webview.Source = (WebViewSource)infoContainer.getExternalUrl();
                notingToLoad.IsVisible = false;
                webview.IsVisible = true;
                return;
            }
            webview.IsVisible = false;
            notingToLoad.IsVisible = true;
        }
        catch (Exception)
        {
            webview.IsVisible = false;
            notingToLoad.IsVisible = true;
        }
    }
}
