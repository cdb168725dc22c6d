using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The dashboard at //Home: the student's courses, popular courses and announcements, loaded each
/// time the page appears.
/// </summary>
public partial class Home : ContentPage
{
    private readonly HomePageViewModel viewModel;

    public Home(HomePageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        this.viewModel = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await viewModel.GetDashboardData();
    }
}
