using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// One MCQ test in the web view. Shell hands the query (course_item_id, course_name, slug) to the
/// view model through its QueryProperty attributes, since it is this page's BindingContext; the
/// view model then builds https://{public_domain_url}/{MCQ_TEST_SUB_URL}/{slug}/{id}/.
/// </summary>
public partial class McqTestPage : ContentPage
{
    private readonly PrelimsTestViewModel viewModel;
    private readonly IUserInfoContainer infoContainer;

    public McqTestPage(PrelimsTestViewModel viewModel, IUserInfoContainer infoContainer)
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
    /// Shows the web view only when the test's address was built, otherwise the notice; any
    /// exception is swallowed, leaving both views unchanged.
    /// </summary>
    private async Task FetchExternalAtAsync()
    {
        try
        {
            await ExternalWebPage.Show(viewModel.FetchExternalToken, webview, notingToLoad, infoContainer);
        }
        catch (Exception) { }
    }
}
