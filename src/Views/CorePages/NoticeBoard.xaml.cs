using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The announcements list; each row's button opens the link in the announcement.
/// </summary>
public partial class NoticeBoard : ContentPage
{
    private readonly NoticeBoardViewModel viewModel;

    public NoticeBoard(NoticeBoardViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        this.viewModel = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.FetchAnnouncements();
    }
}
