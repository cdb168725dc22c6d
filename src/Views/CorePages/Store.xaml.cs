using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The store web page. The view model stores the URL (a "load_url" query, i.e. a locked course's
/// link, else the user's all-courses URL), login URL and token in the container; the web view then
/// opens that URL. Shell applies the query to the view model itself, as the page's BindingContext.
/// </summary>
public partial class Store : ContentPage
{
    private readonly StoreViewModel viewModel;
    private readonly IUserInfoContainer infoContainer;

    public Store(StoreViewModel viewModel, IUserInfoContainer infoContainer)
    {
        InitializeComponent();
        BindingContext = viewModel;
        this.viewModel = viewModel;
        this.infoContainer = infoContainer;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ExternalWebPage.Show(viewModel.SetUrlInfo, webview, notingToLoad, infoContainer);
    }
}
