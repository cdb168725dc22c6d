using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The sidebar's prelims test series in the web view, at the address the external-auth call gives.
/// </summary>
public partial class PrelimsTest : ContentPage
{
    private readonly PrelimsTestViewModel viewModel;
    private readonly IUserInfoContainer infoContainer;

    public PrelimsTest(PrelimsTestViewModel viewModel, IUserInfoContainer infoContainer)
    {
        InitializeComponent();
        BindingContext = viewModel;
        this.viewModel = viewModel;
        this.infoContainer = infoContainer;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await FetchExternalAtAsync();
    }

    /// <summary>
    /// Shows the web view only when the list address was obtained, otherwise the notice; any
    /// exception is swallowed, leaving both views unchanged.
    /// </summary>
    private async Task FetchExternalAtAsync()
    {
        try
        {
            if (await viewModel.FetchExternalToken())
            {
                webview.Source = infoContainer.getExternalUrl();
                notingToLoad.IsVisible = false;
                webview.IsVisible = true;
            }
            else
            {
                webview.IsVisible = false;
                notingToLoad.IsVisible = true;
            }
        }
        catch (Exception) { }
    }
}
