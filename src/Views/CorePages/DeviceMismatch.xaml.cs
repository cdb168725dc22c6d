using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// Shown for D0004: this device is registered as another device type; the registered device
/// arrives as the view model's "data" query property.
/// </summary>
public partial class DeviceMismatch : ContentPage
{
    public DeviceMismatch(DeviceRegistrationViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
