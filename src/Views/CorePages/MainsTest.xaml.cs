/*
 * Loads an external web page into a WebView once the view model confirms an external token, and
 * shows a placeholder view instead when it does not. The Loaded handler is attached on appearing
 * and detached on disappearing, and it runs the token fetch. Navigating to the page locks the
 * shell flyout.
 */
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

public partial class MainsTest : ContentPage
{
	private readonly MainTestViewModel viewModel;
	private readonly IUserInfoContainer infoContainer;
	public MainsTest(MainTestViewModel viewModel, IUserInfoContainer infoContainer)
	{
		InitializeComponent();
		this.BindingContext = viewModel;
		this.viewModel = viewModel;
		this.infoContainer = infoContainer;
	}


    protected override void OnAppearing()
    {
        base.OnAppearing();
		// Detached again in OnDisappearing, so repeated appearances do not stack duplicate
		// handlers.
		this.Loaded += MainsTest_Loaded;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        this.Loaded -= MainsTest_Loaded;
    }

    private async void MainsTest_Loaded(object? sender, EventArgs e)
    {
        await this.FetchExternalAtAsync(viewModel, infoContainer);
    }
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
        global::Microsoft.Maui.Controls.Shell.Current.FlyoutBehavior = global::Microsoft.Maui.FlyoutBehavior.Locked;
        base.OnNavigatedTo(args);
	}
    private async Task FetchExternalAtAsync(MainTestViewModel viewModel, IUserInfoContainer infoContainer)
    {
        try
        {
            // Only a true result swaps in the WebView; false hides it and shows the placeholder,
            // so exactly one is visible.
            if (await viewModel.FetchExternalToken(""))
            {
                this.webview.Source = infoContainer.getExternalUrl();
                this.notingToLoad.IsVisible = false;
                this.webview.IsVisible = true;

            }
            else
            {
                this.webview.IsVisible = false;
                this.notingToLoad.IsVisible = true;
            }
        } catch (Exception) { }
    }
}
