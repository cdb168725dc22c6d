using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The chat web page at the URL the view model stores in the container.
/// </summary>
public partial class Chat : ContentPage
{
    private readonly ChatViewModel viewModel;
    private readonly IUserInfoContainer infoContainer;

    public Chat(ChatViewModel viewModel, IUserInfoContainer infoContainer)
    {
        InitializeComponent();
        BindingContext = viewModel;
        this.viewModel = viewModel;
        this.infoContainer = infoContainer;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ExternalWebPage.Show(viewModel.SetupChatUrls, webview, notingToLoad, infoContainer);
    }
}
