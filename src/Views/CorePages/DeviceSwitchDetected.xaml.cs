using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// Shown for S0004: another device holds the session; the active device arrives as the view
/// model's "data" query property, and switching moves the session here.
/// </summary>
public partial class DeviceSwitchDetected : ContentPage
{
    public DeviceSwitchDetected(DeviceRegistrationViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
