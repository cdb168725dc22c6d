/*
 * Shows the mains-practice web content for the course held in the binding context, or a
 * placeholder when there is none. Both a binding-context change and the Loaded event, which fires
 * after a 100 ms delay, try the same fetch. The hasLoadedData flag lets only one of them proceed.
 * A failed fetch clears the flag, so a later trigger can retry. The submit button is forwarded as
 * an event for the hosting page to handle.
 */
using LantaVia.CustomViews;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages.CourseDetails.TabbedDetails;

public partial class MainTestPractice : ContentView
{
    private readonly MainsPracticeViewModel viewModel;
    private readonly IUserInfoContainer infoContainer;
    /// <summary>
    /// This is set before the first await, so a second trigger arriving mid-fetch returns early. It
    /// is cleared again when the fetch throws.
    /// </summary>
    private bool hasLoadedData;

    /// <summary>
    /// Raised by the submit button; the course page opens the answer copy form for it.
    /// </summary>
    public event EventHandler? OnSubmitCopyClicked;

    public MainTestPractice()
    {
        InitializeComponent();

        // Services come from the running app's handler. Constructing the view before that handler
        // exists throws.
        var services = Application.Current?.Handler?.MauiContext?.Services;
        if (services == null)
        {
            throw new InvalidOperationException("MauiContext services are not available.");
        }
        viewModel = services.GetRequiredService<MainsPracticeViewModel>();
        infoContainer = services.GetRequiredService<IUserInfoContainer>();
        this.BindingContextChanged += OnBindingContextChanged;
        Loaded += OnLoaded;
    }

    /// <summary>
    /// This does nothing until the context is a CourseDetailsViewModel with a loaded CourseDetail.
    /// OnLoaded then acts as the second chance.
    /// </summary>
    private async void OnBindingContextChanged(object sender, EventArgs e)
    {
        if (!hasLoadedData)
        {
            var vm = BindingContext as CourseDetailsViewModel;
            if (vm is { CourseDetail: not null })
            {
                await FetchExternalAtAsync(viewModel, infoContainer, vm);
            }
        }
    }

    private async void OnLoaded(object sender, EventArgs e)
    {
        // The binding context is read 100 ms after loading, in case CourseDetail was still null
        // when the context changed.
        await Task.Delay(100);
        if (!hasLoadedData)
        {
            var vm = BindingContext as CourseDetailsViewModel;
            if (vm is { CourseDetail: not null })
            {
                await FetchExternalAtAsync(viewModel, infoContainer, vm);
            }
        }
    }

    /// <summary>
    /// The parameters shadow the fields of the same names. Callers pass those fields in.
    /// </summary>
    private async Task FetchExternalAtAsync(
        MainsPracticeViewModel viewModel,
        IUserInfoContainer infoContainer,
        CourseDetailsViewModel vm)
    {
        if (hasLoadedData)
            return;

        try
        {
            if (vm?.CourseDetail?.Id == null)
                return;

            // The flag is claimed before awaiting the token fetch, so the other trigger stops at
            // the hasLoadedData check above.
            hasLoadedData = true;

            var exists = await viewModel.FetchExternalToken(vm.CourseDetail.Id);
            if (exists)
            {
                // The address is read from the user info container only after FetchExternalToken
                // reports that a token exists for this course id.
                webview.Source = infoContainer.getExternalUrl();

                notingToLoad.IsVisible = false;
                webview.IsVisible = true;
                return;
            }

            webview.IsVisible = false;
            notingToLoad.IsVisible = true;
        }
        catch (Exception ex)
        {
            // Clearing the flag lets the next binding-context change or load attempt the fetch
            // again. Meanwhile the placeholder is shown.
            hasLoadedData = false;
            webview.IsVisible = false;
            notingToLoad.IsVisible = true;
        }
    }

    private void SubmitCopyButton_Clicked(object? sender, EventArgs e)
    {
        OnSubmitCopyClicked?.Invoke(this, e);
    }

    /// <summary>
    /// Opens the uploaded answer sheet at its address in the system browser; a failure is only
    /// written to the console.
    /// </summary>
    private async void ViewUploadedAnswerSheet_ButtonClicked(object? sender, ViewUploadededAnswerSheetEventArgs e)
    {
        try
        {
            await Browser.Default.OpenAsync(e.model.File_url, BrowserLaunchMode.SystemPreferred);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
