using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// Version upgrade (V0002/V0003): get the new build from the error's download link, or skip this
/// version and go on to the courses.
/// </summary>
public partial class VersionUpgrade : ContentPage
{
    public VersionUpgrade(VersionControlViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
