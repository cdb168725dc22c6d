using LantaVia.Constants;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// Shown for D0002: names and registers this device, then fetches the profile and goes on to the
/// courses.
/// </summary>
public partial class DeviceRegistration : ContentPage
{
    private readonly DeviceRegistrationViewModel viewModel;

    public DeviceRegistration(DeviceRegistrationViewModel viewModel)
    {
        InitializeComponent();
        this.viewModel = viewModel;
        BindingContext = viewModel;
    }

    async void OnRegisterClicked(object sender, EventArgs e)
    {
        if (await viewModel.RegisterDevice())
        {
            await viewModel.FetchUserInfo();
            await Shell.Current.GoToAsync(AppConstants.COURSE_ROUTE);
        }
    }
}
