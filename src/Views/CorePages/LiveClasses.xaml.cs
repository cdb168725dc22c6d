using Microsoft.Extensions.Logging;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The sidebar's live classes: the student's live classes, each with a Join button that hands the
/// class to the live-class app, as the course's live-classes tab does.
/// </summary>
public partial class LiveClasses : ContentPage
{
    LiveClassesViewModel viewModel;
    ISmallDataStorage storage;
    ILogger<LiveClasses> logger;
    IUserInfoContainer containerUserInfo;
    UniqueIdHelper uniqueIdHelper;
    long clickedLastLiveClasses = 0;
    ServerLogger serverLogger;

    public LiveClasses(LiveClassesViewModel viewModel, ISmallDataStorage storage, ILogger<LiveClasses> logger,
        IUserInfoContainer containerUserInfo, UniqueIdHelper uniqueIdHelper, ServerLogger serverLogger)
    {
        InitializeComponent();
        BindingContext = viewModel;
        this.viewModel = viewModel;
        this.storage = storage;
        this.logger = logger;
        this.containerUserInfo = containerUserInfo;
        this.uniqueIdHelper = uniqueIdHelper;
        this.serverLogger = serverLogger;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.getLiveClasses();
    }

    private void OnAttendLiveClassButtonClicked(object sender, EventArgs args)
    {
        var liveClass = ((BindableObject)sender).BindingContext;
        long currentTimeInMillis = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (liveClass is LiveClass live && containerUserInfo.getUserInfo() != null && currentTimeInMillis - clickedLastLiveClasses > 2)
        {
            clickedLastLiveClasses = currentTimeInMillis;
            Task.Run(async () =>
            {
                try
                {
                    string? token = await storage.GetToken();
                    if (token == null)
                    {
                        return;
                    }

                    UserInfo user = containerUserInfo.getUserInfo();
                    if (user == null)
                    {
                        return;
                    }

                    if (user.personal_info != null)
                    {
                        LiveClassLauncher launcher = new(serverLogger, logger, storage, uniqueIdHelper);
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
            clickedLastLiveClasses = currentTimeInMillis;
        }
    }
}
