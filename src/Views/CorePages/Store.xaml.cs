using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The store web page. A "load_url" query (a locked course's link) is handed to the view model,
/// which stores the URL, login URL and token in the container; the web view then opens that URL.
/// </summary>
[QueryProperty(nameof(LoadUrl), "load_url")]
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

    public string? LoadUrl
    {
        get => viewModel.LoadUrl;
        set => viewModel.LoadUrl = value;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var hasUrl = await viewModel.SetUrlInfo();
        if (hasUrl)
            webview.Source = infoContainer.getExternalUrl();
        webview.IsVisible = hasUrl;
        notingToLoad.IsVisible = !hasUrl;
    }
}
