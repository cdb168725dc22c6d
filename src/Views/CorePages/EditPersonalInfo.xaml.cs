using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// Profile completion (D0006): the name and email from the error's "data" prefill the form, which
/// sends them or logs out.
/// </summary>
public partial class EditPersonalInfo : ContentPage
{
    private readonly EditPersonalInfoViewModel viewModel;

    public EditPersonalInfo(EditPersonalInfoViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        this.viewModel = viewModel;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        viewModel.OnNavigatedTo();
    }
}
