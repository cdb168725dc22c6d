using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The sidebar's prelims test page, the same as the course's prelims tab: the view model fetches the
/// external token and URL, and the web view opens that URL, or the notice shows.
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
        try
        {
            await ExternalWebPage.Show(viewModel.FetchExternalToken, webview, notingToLoad, infoContainer);
        }
        catch (Exception) { }
    }
}
