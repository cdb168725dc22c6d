using CommunityToolkit.Maui.Views;
using LantaVia.ViewModels;

namespace LantaVia.Popups;

/// <summary>
/// Asks for the reason before a device is deactivated; its picker and buttons work on the view
/// model that opened it.
/// </summary>
public partial class ChooseDeviceRemovalReasonPopup : Popup
{
    public ChooseDeviceRemovalReasonPopup(DeviceRegistrationViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
