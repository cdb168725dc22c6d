using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The DNS setting: shows whether Cloudflare DNS is in use and toggles it (Windows-only WMI; elsewhere
/// the view model's permission check answers "Run as Administrator").
/// </summary>
public partial class Settings : ContentPage
{
    public Settings(SettingViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
