using CommunityToolkit.Maui.Views;

namespace LantaVia.Popups;

/// <summary>
/// Shown while a request runs; it can't be dismissed by tapping outside.
/// </summary>
public partial class LoadingPopup : Popup
{
    public LoadingPopup()
    {
        InitializeComponent();
    }
}
