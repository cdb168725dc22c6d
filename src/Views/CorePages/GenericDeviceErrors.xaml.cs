using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// Shown for D0001, D0003 and D0005. The code and, for D0003, the device data arrive as the view
/// model's query properties; with a registered device the user can unregister it with a reason.
/// </summary>
public partial class GenericDeviceErrors : ContentPage
{
    public GenericDeviceErrors(DeviceRegistrationViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
