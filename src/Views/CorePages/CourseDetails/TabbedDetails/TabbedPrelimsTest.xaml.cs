/*
 * Shows the prelims test in a web view. Services come from the MAUI provider at construction. On
 * Loaded, the view asks the view model for an external token. On success the web view loads the
 * container's external URL; otherwise, or on any exception, a placeholder is shown.
 */
using Microsoft.Extensions.DependencyInjection;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages.CourseDetails.TabbedDetails;

public partial class TabbedPrelimsTest : ContentView
{
    private readonly PrelimsTestViewModel viewModel;
    private readonly IUserInfoContainer infoContainer;
    public TabbedPrelimsTest()
    {
        InitializeComponent();
        // Get services from the MAUI DI container
        var services = Application.Current?.Handler?.MauiContext?.Services;
        // Construction throws if the app handler or MAUI context is not ready yet.
        if (services == null)
        throw new InvalidOperationException("MauiContext services are not available.");
        // Resolve your ViewModel
        viewModel = services.GetRequiredService<PrelimsTestViewModel>();
        infoContainer = services.GetRequiredService<IUserInfoContainer>();
        Loaded += PrelimsTest_Loaded;
    }
    /// <summary>
    /// This is async void as an event handler; FetchExternalAtAsync catches its own exceptions.
    /// </summary>
    async void PrelimsTest_Loaded(object? sender, EventArgs e)
    {
        await FetchExternalAtAsync(viewModel, infoContainer);
	}
    private async Task FetchExternalAtAsync(PrelimsTestViewModel viewModel, IUserInfoContainer infoContainer)
    {
        try
        {
            // Web view and placeholder visibility are always set together, so exactly one shows.
            if (await viewModel.FetchExternalToken()){
                webview.Source = infoContainer.getExternalUrl();
                notingToLoad.IsVisible = false;
                webview.IsVisible = true;
            }
            else{
                webview.IsVisible = false;
                notingToLoad.IsVisible = true;
            }
        }
        catch (Exception){
            webview.IsVisible = false;
            notingToLoad.IsVisible = true;
        }
}
   
}
