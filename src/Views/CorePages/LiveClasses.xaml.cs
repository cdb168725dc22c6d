/*
 * Shows the live-class list held by the view model and launches the class whose Attend button is
 * pressed. The list is requested on every appearance. On Attend, the token from storage and the
 * student's personal info from the container are handed, with the class id, to a LiveClassLauncher
 * built from this page's server logger, logger, storage and id helper.
 */
using Microsoft.Extensions.Logging;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The sidebar's list of all live classes; Attend hands the class to the live-class app.
/// </summary>
public partial class LiveClasses : ContentPage
{
    private readonly LiveClassesViewModel viewModel;
    private readonly ISmallDataStorage storage;
    private readonly IUserInfoContainer infoContainer;
    private readonly UniqueIdHelper uniqueIdHelper;
    private readonly ServerLogger serverLogger;
    private readonly ILogger<LiveClasses> logger;

    public LiveClasses(LiveClassesViewModel viewModel, ISmallDataStorage storage, IUserInfoContainer infoContainer,
        UniqueIdHelper uniqueIdHelper, ServerLogger serverLogger, ILogger<LiveClasses> logger)
    {
        InitializeComponent();
        BindingContext = viewModel;
        this.viewModel = viewModel;
        this.storage = storage;
        this.infoContainer = infoContainer;
        this.uniqueIdHelper = uniqueIdHelper;
        this.serverLogger = serverLogger;
        this.logger = logger;
    }

    /// <summary>
    /// The list is requested on each appearance, not once at construction, so coming back to the
    /// page asks for it again.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.getLiveClasses();
    }

    /// <summary>
    /// Launches like the course tab does: nothing happens without a token or the student's
    /// personal info, and a failure is only logged.
    /// </summary>
    private async void LiveClassJoinHorizontalTemplate_AttendClicked(object? sender, LiveClass liveClass)
    {
        try
        {
            string? token = await storage.GetToken();
            UserInfo? user = infoContainer.getUserInfo();
            if (token == null || user?.personal_info == null)
            {
                return;
            }
            // A new launcher is made for each click from the injected services, so no launcher
            // state carries from one attempt to the next.
            LiveClassLauncher launcher = new(serverLogger, logger, storage, uniqueIdHelper);
            // A missing id, mobile or name is passed as an empty string and does not block the
            // launch; only a null personal_info as a whole stops it.
            await launcher.LaunchLiveClass(
                liveClass.Id,
                token,
                "YOUR_LIVE_CLASS_APP_KEY",
                user.personal_info.id ?? "",
                user.personal_info.mobile ?? "",
                user.personal_info.name ?? ""
            );
        }
        catch (Exception e)
        {
            // This handler is async void, so an exception that escaped it would reach no awaiting
            // caller; catching it here keeps a failed launch to a log entry.
            logger.LogError(e, "Error while launching liveClass");
        }
    }
}
