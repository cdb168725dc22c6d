using CommunityToolkit.Maui.Views;

namespace LantaVia.Popups;

/// <summary>
/// Shown while a video is unpacked and the player starts, or while a PDF is prepared for the
/// viewer; it can't be dismissed by tapping outside.
/// </summary>
public partial class ExtractingPopup : Popup
{
    public ExtractingPopup()
    {
        InitializeComponent();
    }
}
