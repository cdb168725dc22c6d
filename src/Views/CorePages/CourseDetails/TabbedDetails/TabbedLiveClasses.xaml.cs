/*
 * Launches a live class when its attend button is tapped. The handler rate-limits taps and then,
 * on a background task, reads the stored token and the current user. It passes these with the
 * class id to a new LiveClassLauncher. All collaborators are resolved from the app's service
 * container when the view is constructed.
 */
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages.CourseDetails.TabbedDetails;

public partial class TabbedLiveClasses : ContentView
{
    LiveClassesViewModel viewModel;
    ISmallDataStorage storage;
    ILogger<TabbedLiveClasses> logger;
    public IUserInfoContainer containerUserInfo;
    UniqueIdHelper uniqueIdHelper;
    Task? liveClassLaunchTask;
    /// <summary>
    /// This holds Unix seconds, not milliseconds, for the most recent tap, whether the tap was
    /// accepted or rejected.
    /// </summary>
    long clickedLastLiveClasses=0;
    ServerLogger serverLogger;

    public event EventHandler? LoadLiveClassData;

    public TabbedLiveClasses()
    {
        InitializeComponent();

        var services = Application.Current?.Handler?.MauiContext?.Services;
        if (services == null)
        {
            throw new InvalidOperationException("MauiContext services are not available.");
        }

        viewModel=services.GetRequiredService<LiveClassesViewModel>();
        storage = services.GetRequiredService<ISmallDataStorage>();
        logger = services.GetRequiredService<ILogger<TabbedLiveClasses>>();
        containerUserInfo = services.GetRequiredService<IUserInfoContainer>();
        uniqueIdHelper = services.GetRequiredService<UniqueIdHelper>();
        serverLogger = services.GetRequiredService<ServerLogger>();
    }

    private void OnAttendLiveClassButtonClicked(object sender, object liveClass)
    {
        // ToUnixTimeSeconds gives whole seconds, so the gap test below is in seconds.
        long currentTimeInMillis = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // A tap counts only if more than two seconds have passed since the last tap. For example,
        // with the last tap at 100, a tap at 102 is refused and a tap at 103 launches. User info
        // must also be present.
        if (liveClass is LiveClass live && containerUserInfo.getUserInfo() != null && currentTimeInMillis - clickedLastLiveClasses > 2)
        {
            clickedLastLiveClasses = currentTimeInMillis;
            // The launch runs off the UI thread and is not awaited. Failures are caught inside and
            // only logged.
            Task.Run(async () =>
            {
                try
                {
                    string? token = await storage.GetToken();
                    if (token == null)
                    {
                        return;
                    }

                    // User info is read again inside the task because it may have been cleared
                    // since the tap was checked.
                    UserInfo user = containerUserInfo.getUserInfo();
                    if (user == null)
                    {
                        return;
                    }

                    if (user.personal_info != null)
                    {
                        LiveClassLauncher launcher = new(serverLogger, logger, storage, uniqueIdHelper);
                        // Missing id, mobile or name values are sent as empty strings.
                        await launcher.LaunchLiveClass(
                            live.Id,
                            token,
                            "YOUR_LIVE_CLASS_APP_KEY",
                            user?.personal_info?.id ?? "",
                            user?.personal_info?.mobile ?? "",
                            user?.personal_info?.name ?? ""
                        );
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Error while launching liveClass");
                }
            });

        }
        else
        {
            // Refused taps also reset the timestamp. For example, after an accepted tap at 100,
            // taps at 102 and 104 are both refused, so tapping every two seconds never launches.
            clickedLastLiveClasses = currentTimeInMillis;
        }
    }
}
