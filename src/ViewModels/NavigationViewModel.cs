/*
 * Drives the app's sidebar menu and two background upkeep jobs. On each route change,
 * changeSelectedItemColors shows or hides the feature tabs in RoutesList from flags in the user's
 * personal info, then starts a mirror latency check and a throttled log upload without awaiting
 * them, and finally marks which tab is selected. RoutesList is the state shared by the toggles and
 * the selection loop. SendLogToServer compresses the logs, uploads them through a presigned URL
 * and records the send time, which later calls compare against a server-given interval.
 * RefreshConfig fetches the personal info again behind a wait dialog and stamps AppConfig on
 * success.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Config;
using LantaVia.Constants;
using LantaVia.Extenstions;
using LantaVia.Popups;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewSpecificModels;

namespace LantaVia.ViewModels;

public partial class NavigationViewModel : ObservableObject
{
    /// <summary>
    /// Measures the mirror hosts in GetBestVideoUrlAsync and holds the best URL that is read back
    /// after the run.
    /// </summary>
    public required LatencyChecker latencyChecker;

    /// <summary>
    /// Receives the failure messages from both the log upload and the latency check.
    /// </summary>
    public required ServerLogger serverLogger;
    /// <summary>
    /// Builds the archive whose path SendLogToServer uploads and then deletes.
    /// </summary>
    public required LogFileCompressor logFileCompressor;
    /// <summary>
    /// Supplies the presigned upload URL and performs the upload itself.
    /// </summary>
    public required UserLogApiService logApiService;
    /// <summary>
    /// Holds the time of the last successful upload, which SendLogToServer reads to decide whether
    /// to send again.
    /// </summary>
    public required ISmallDataStorage smallStorage;

    /// <summary>
    /// Starts non-null, so the null-forgiving access in RefreshConfig holds as long as nothing
    /// assigns null here.
    /// </summary>
    [ObservableProperty]
    public Configs? appConfig = new Configs();

    [ObservableProperty]
    public string? appVersion = "251203";

    /// <summary>
    /// Every dependency comes in through this constructor; authService is kept only in a private
    /// field.
    /// </summary>
    public NavigationViewModel(LatencyChecker latencyChecker, ServerLogger serverLogger,
        LogFileCompressor logFileCompressor, UserLogApiService logApiService, ISmallDataStorage smallDataStorage, LoginAndAuthService authService)
    {
        this.authService = authService;
        this.latencyChecker = latencyChecker;
        this.serverLogger = serverLogger;
        this.logFileCompressor = logFileCompressor;
        this.logApiService = logApiService;
        this.smallStorage = smallDataStorage;
    }

    /// <summary>
    /// Used only by RefreshConfig.
    /// </summary>
    private readonly LoginAndAuthService authService;

    /// <summary>
    /// Fetches the user's profile, and with it the feature flags and mirrors, again behind the
    /// wait dialog; the config counts as refreshed once that succeeds.
    /// </summary>
    public async Task RefreshConfig(PleaseWaitDialog pleaseWaitDialog)
    {
        // The popup is shown before the request, and the finally block closes it even if
        // GetPersonalInfo throws; the exception still reaches the caller.
        Shell.Current.CurrentPage.ShowPopup(pleaseWaitDialog);
        try
        {
            // Only a Success status moves LastRefreshed; any other status leaves the previous time
            // in place.
            if ((await authService.GetPersonalInfo()).Status == Status.Success)
                AppConfig!.LastRefreshed = DateTime.Now;
        }
        finally
        {
            pleaseWaitDialog.Close();
        }
    }

    /// <summary>
    /// Does nothing when there is no user info. Otherwise it decides whether a send is due, then
    /// compresses, uploads and cleans up, catching every exception so a background caller never
    /// sees one.
    /// </summary>
    public async Task SendLogToServer(IUserInfoContainer infoContainer)
    {
        var info = infoContainer.getUserInfo();

        if (info != null)
        {
            var lastSent = await smallStorage.getLastLogSent();

            // A send is due when no earlier send is stored, when there is no personal info, or
            // when the server gives no interval. Otherwise it is due only once the elapsed time
            // exceeds the interval in hours. With an interval of 4 and a last send 3 hours ago, 3h
            // > 4h is false and nothing is sent; at 5 hours it sends.
            var condition = false;
            if (lastSent != null && info.personal_info != null)
            {
                if (info.personal_info.server_log_file_send_interval != null)
                {
                    // lastSent is known non-null here, so the lifted subtraction yields a real
                    // TimeSpan for the comparison below.
                    var elaspsedSinceLastLogSend = DateTime.Now - lastSent;
                    var fromServer = TimeSpan.FromHours(
                        info.personal_info.server_log_file_send_interval ?? 4);
                    if (elaspsedSinceLastLogSend > fromServer)
                    {
                        condition = true;
                    }
                }
                else
                {
                    condition = true;
                }
            }
            else
            {
                condition = true;
            }

            try
            {
                if (logFileCompressor != null && condition == true)
                {

                    // The mobile number, or "Default" when it is missing, is passed into the
                    // archive name. Silent mode is requested because this runs in the background.
                    var path = await logFileCompressor.CompressAndSaveLatestLogsAndReturnPath(
                        info?.personal_info?.mobile ?? "Default",
                        LogFileCompressor.CompressLogMode.Silent);

                    // A fresh presigned URL is requested on every attempt, not reused between
                    // sends.
                    var presignedUrl = await logApiService.GetFileUploadPresignedUrl();

                    if (presignedUrl != null && presignedUrl.Data != null && presignedUrl.Status == Status.Success)
                    {
                        var sentResult = await logApiService.UploadLogFiles(path, presignedUrl.Data.Url);
                        if (sentResult.Status == Status.Success)
                        {
                            // Only a successful upload stores the timestamp. After a failed upload
                            // the next route change tries again instead of waiting out the
                            // interval.
                            await smallStorage.storeLastLogSent(DateTime.Now);
                            File.Delete(path);
                        }
                        else
                        {
                            // The archive is removed on a failed upload too, so each attempt
                            // compresses anew.
                            File.Delete(path);
                            await serverLogger.LogNormalMessage("sending log file to server failed:" +
                                                                sentResult.Message);
                        }
                    }
                    else
                    {
                        // Reached when the presigned URL request fails or returns no data; the
                        // service's message is logged, or an empty string when there is none.
                        await serverLogger.LogError("Error whille sending logs", presignedUrl?.Message ?? "", null);
                    }
                }
            }
            catch (Exception e)
            {
                // Covers failures in compression, the network calls and file deletion alike; the
                // send time is not updated on this path.
                await serverLogger.LogError("Error whille sending logs", e.Message ?? "", e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Returns the cached best URL when mirror test info already exists. Otherwise it measures the
    /// configured mirrors and returns the checker's pick. It returns null when the user info,
    /// personal info or burl config is missing.
    /// </summary>
    public async Task<string?> GetBestVideoUrlAsync(IUserInfoContainer infoContainer)
    {
        if (infoContainer.getUserInfo() == null) return null;


        var userInfo = infoContainer.getUserInfo();
        var mirrorTestInfo = infoContainer.getMirrorTestInfo();

        if (userInfo != null)
        {
            if (userInfo?.personal_info != null)
            {
                if (userInfo?.personal_info.burl_config != null)
                {
                    var urlList = userInfo.personal_info.burl_config.alternate_burl_list
                        .Select(url => "https://" + url + userInfo.personal_info.burl_config.test_path)
                        .ToList();

                    // A stored mirror test result wins, and the URL list built above goes unused
                    // in that case.
                    if (infoContainer.getUserInfo() != null && infoContainer.getMirrorTestInfo() != null)
                    {
                        return infoContainer.getMirrorTestInfo()?.BestUrl;
                    }

                    // Passes the server's logging flag and minimum latency through. The callback
                    // forwards errors to the server log, reordering the arguments so the message
                    // comes first.
                    await latencyChecker.LogBestVideoUrlAsync(
                        urlList,
                        userInfo.personal_info.burl_config.log_to_server,
                        userInfo.personal_info.burl_config.min_latency_in_ms,
                        async (logTextError, jsonText, message) =>
                        {
                            await serverLogger.LogError(message, logTextError, jsonText);
                        });


                    // The result is read from the checker's state after the run has finished, not
                    // from the value of the call.
                    return latencyChecker.GetBestUrl();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Ordered sidebar entries. Entries with IsVisible false stay hidden until a toggle finds them.
    /// The toggles find their entry by a substring of Title, except Store, which is found by Route
    /// because its title can be replaced, so renaming a title or route breaks that lookup.
    /// </summary>
    [ObservableProperty]
    public ObservableCollection<SidebarItems>? routesList = new ObservableCollection<SidebarItems>()
    {
        new SidebarItems()
        {
            // Routes are matched with exact Equals in changeSelectedItemColors, so this string
            // must match the navigated route exactly.
            Route = "//Course",
            Title = "Home",
            ImageName = "course_gray.png",
            SelectedImage = "home_blue.png",
            UnselectedImage = "home_gray.png"
        },
        new SidebarItems
        {
            Route = "//LiveClasses",
            Title = "Live Classes",
            ImageName = "live_classes_gray.png",
            SelectedImage = "live_classes_blue.png",
            UnselectedImage = "live_classes_gray.png",
            IsVisible = false
        },
        new SidebarItems
        {
            Route = "//MainsTest",
            Title = "Mains Test",
            ImageName = "main_test_series_gray.png",
            SelectedImage = "main_test_series_blue.png",
            UnselectedImage = "main_test_series_gray.png",
            IsVisible = false
        },
        new SidebarItems
        {
            Route = "//PrelimsTest",
            Title = "Prelims Test",
            ImageName = "prelims_test_series_gray.png",
            SelectedImage = "prelims_test_series_blue.png",
            UnselectedImage = "prelims_test_series_gray.png",
            IsVisible = false
        },
        new SidebarItems
        {
            Route = "//Store",
            Title = "Store",
            ImageName = "shop_gray.png",
            SelectedImage = "shop_blue.png",
            UnselectedImage = "shop_gray.png",
            IsVisible = false
        },
        new SidebarItems
        {
            Route = "//Chat",
            Title = "Chat",
            ImageName = "chat_gray.png",
            SelectedImage = "chat_blue.png",
            UnselectedImage = "chat_gray.png"
        },
        new SidebarItems()
        {
            Route = "//Notifications",
            Title = "Notifications",
            ImageName = "notification_gray.png",
            SelectedImage = "notification_blue.png",
            UnselectedImage = "notification_gray.png"
        },
        new SidebarItems()
        {
            Route = "//NoticeBoard",
            Title = "Notice Board",
            ImageName = "notice_board_gray.png",
            SelectedImage = "notice_board_blue.png",
            UnselectedImage = "notice_board_gray.png"
        },
        new SidebarItems()
        {
            Route = "//RegisteredDevices",
            Title = "Device Registration",
            ImageName = "device_registration_gray.png",
            SelectedImage = "device_registration_blue.png",
            UnselectedImage = "device_registration_gray.png"
        },
        new SidebarItems()
        {
            Route = "//CustomerSupport",
            Title = "Customer Support",
            ImageName = "customer_support.png",
            SelectedImage = "customer_support.png",
            UnselectedImage = "customer_support.png"
        },
        new SidebarItems()
        {
            Route = "//Mentoring",
            Title = "Mentoring",
            ImageName = "mentoring_gray.png",
            SelectedImage = "mentoring_blue.png",
            UnselectedImage = "mentoring_gray.png"
        },
        new SidebarItems()
        {
            Route = "//Faq",
            Title = "FAQ",
            ImageName = "faq.png",
            SelectedImage = "faq.png",
            UnselectedImage = "faq.png"
        },
        new SidebarItems()
        {
            Route = "//MyAccount",
            Title = "My Account",
            ImageName = "my_account_gray.png",
            SelectedImage = "my_account_blue.png",
            UnselectedImage = "my_account_gray.png"
        },
        new SidebarItems()
        {
            Route = "//DownloadLogs",
            Title = "Download Logs",
            ImageName = "download_white_outline.png",
            SelectedImage = "download_white_outline.png",
            UnselectedImage = "download_white_outline.png"
        },
        new SidebarItems()
        {
            Route = "//UploadLogs",
            Title = "Upload Logs",
            ImageName = "download_white_outline.png",
            SelectedImage = "upload_black_outline.png",
            UnselectedImage = "upload_black_outline.png"
        },
        new SidebarItems()
        {
            Route = "//Settings",
            Title = "Settings",
            ImageName = "settings_gray.png",
            SelectedImage = "settings_blue.png",
            UnselectedImage = "settings_gray.png"
        }
    };

    /// <summary>
    /// Kept outside RoutesList, so the selection loop and the toggles never touch it.
    /// </summary>
    [ObservableProperty]
    public SidebarItems? logoutTab = new SidebarItems()
    {
        Route = "//Logout",
        Title = "Logout",
        ImageName = "logout_black.png",
        SelectedImage = "logout_black.png",
        UnselectedImage = "logout_black.png"
    };

    /// <summary>
    /// Keeps the Course tab highlighted on course detail pages. With parent "//Course" and child
    /// "//Course/CourseDetails" or "//Home/CourseDetails" it returns true; any other pair returns
    /// false.
    /// </summary>
    public bool isNestedSpecialCase(string parentRoute, string childRoute)
    {
        if (parentRoute.Equals("//Course") && childRoute.Equals("//Home/CourseDetails"))
        {
            return true;
        }

        if (parentRoute.Equals("//Course") && childRoute.Equals("//Course/CourseDetails"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the first entry whose title contains "Mains Test" when mains_test is true. It hides
    /// the entry when the flag is false or null, or when there is no user info.
    /// </summary>
    void ToggleMainTest(IUserInfoContainer infoContainer)
    {
        int mainTestIndex = -1;

        for (int i = 0; i < RoutesList.Count; i++)
        {
            if (RoutesList[i].Title.Contains("Mains Test"))
            {
                mainTestIndex = i;
                break;
            }
        }

        var userInfo = infoContainer?.getUserInfo();

        // Both conditions also require the index to be below Count - 1, so an entry at the last
        // position of the list would never be changed by this toggle.
        if (mainTestIndex != -1 && mainTestIndex < RoutesList.Count - 1 && userInfo?.personal_info?.mains_test == true)
        {
            RoutesList[mainTestIndex].IsVisible = true;
        }

        if (mainTestIndex != -1 && mainTestIndex < RoutesList.Count - 1 && userInfo?.personal_info?.mains_test != true)
        {
            RoutesList[mainTestIndex].IsVisible = false;
        }
    }

    void TogglePrelimsTest(IUserInfoContainer infoContainer)
    {
        int prelimsTestIndex = -1;

        for (int i = 0; i < RoutesList.Count; i++)
        {
            if (RoutesList[i].Title.Contains("Prelims Test"))
            {
                prelimsTestIndex = i;
                break;
            }
        }

        var userInfo = infoContainer?.getUserInfo();

        // Prelims is visible only when the integration type equals the client wrapper constant; a
        // null personal info counts as not equal.
        var checker = userInfo?.personal_info?.mcq_test_integration_type ==
                      AppConstants.INEGRATION_TYPE_CLIENT_WRAPPER;
        if (prelimsTestIndex != -1 && prelimsTestIndex < RoutesList.Count - 1 && checker)
        {
            RoutesList[prelimsTestIndex].IsVisible = true;
        }

        if (prelimsTestIndex != -1 && prelimsTestIndex < RoutesList.Count - 1 && !checker)
        {
            RoutesList[prelimsTestIndex].IsVisible = false;
        }
    }

    /// <summary>
    /// Chat starts visible in RoutesList, so the first call hides it unless the chat flag is true.
    /// </summary>
    void ToggleChat(IUserInfoContainer infoContainer)
    {
        int chatIndex = -1;

        for (int i = 0; i < RoutesList.Count; i++)
        {
            if (RoutesList[i].Title.Contains("Chat"))
            {
                chatIndex = i;
                break;
            }
        }

        var userInfo = infoContainer?.getUserInfo();

        if (chatIndex != -1 && chatIndex < RoutesList.Count - 1 && userInfo?.personal_info?.chat == true)
        {
            RoutesList[chatIndex].IsVisible = true;
        }

        if (chatIndex != -1 && chatIndex < RoutesList.Count - 1 && userInfo?.personal_info?.chat != true)
        {
            RoutesList[chatIndex].IsVisible = false;
        }
    }

    /// <summary>
    /// Mentoring also starts visible and is hidden unless the mentoring flag is true.
    /// </summary>
    void ToggleMentoring(IUserInfoContainer infoContainer)
    {
        int mentoringIndex = -1;

        for (int i = 0; i < RoutesList.Count; i++)
        {
            if (RoutesList[i].Title.Contains("Mentoring"))
            {
                mentoringIndex = i;
                break;
            }
        }

        var userInfo = infoContainer?.getUserInfo();

        if (mentoringIndex != -1 && mentoringIndex < RoutesList.Count - 1 &&
            userInfo?.personal_info?.mentoring == true)
        {
            RoutesList[mentoringIndex].IsVisible = true;
        }

        if (mentoringIndex != -1 && mentoringIndex < RoutesList.Count - 1 &&
            userInfo?.personal_info?.mentoring != true)
        {
            RoutesList[mentoringIndex].IsVisible = false;
        }
    }

    /// <summary>
    /// Live Classes starts hidden and is shown only while live_class is true.
    /// </summary>
    void ToggleLiveClasses(IUserInfoContainer infoContainer)
    {
        int liveClassIndex = -1;

        for (int i = 0; i < RoutesList.Count; i++)
        {
            if (RoutesList[i].Title.Contains("Live Classes"))
            {
                liveClassIndex = i;
                break;
            }
        }

        var userInfo = infoContainer?.getUserInfo();

        if (liveClassIndex != -1 && liveClassIndex < RoutesList.Count - 1 &&
            userInfo?.personal_info?.live_class == true)
        {
            RoutesList[liveClassIndex].IsVisible = true;
        }

        if (liveClassIndex != -1 && liveClassIndex < RoutesList.Count - 1 &&
            userInfo?.personal_info?.live_class != true)
        {
            RoutesList[liveClassIndex].IsVisible = false;
        }
    }

    /// <summary>
    /// Unlike the other toggles, this one leaves the Store entry unchanged when there is no user
    /// info. With user info, it first renames the tab and then sets its visibility from
    /// all_courses.
    /// </summary>
    void ToggleStore(IUserInfoContainer infoContainer)
    {
        int storeClassIndex = -1;
        var userInfo = infoContainer?.getUserInfo();

        if (userInfo != null)
        {
            for (int i = 0; i < RoutesList.Count; i++)
            {
                // The title is replaced only by a server name longer than one character that
                // differs from the current title, so a one-character name keeps the old title.
                if (RoutesList[i].Route.Contains("//Store") &&
                    userInfo.personal_info != null &&
                    userInfo.personal_info.all_courses_tab_name != null &&
                    userInfo.personal_info.all_courses_tab_name.Length > 1 &&
                    !userInfo.personal_info.all_courses_tab_name.Equals(RoutesList[i].Title))
                {
                    RoutesList[i].Title = userInfo.personal_info.all_courses_tab_name;
                }
            }


            for (int i = 0; i < RoutesList.Count; i++)
            {
                // The search is by route because the rename above may already have changed the
                // title.
                if (RoutesList[i].Route.Contains("Store"))
                {
                    storeClassIndex = i;
                    break;
                }
            }

            if (storeClassIndex != -1 && storeClassIndex < RoutesList.Count - 1 &&
                userInfo?.personal_info?.all_courses == true)
            {
                RoutesList[storeClassIndex].IsVisible = true;
            }

            if (storeClassIndex != -1 && storeClassIndex < RoutesList.Count - 1 &&
                userInfo?.personal_info?.all_courses != true)
            {
                RoutesList[storeClassIndex].IsVisible = false;
            }
        }
    }


    /// <summary>
    /// Called with the current route. The toggles run first so that visibility reflects the latest
    /// flags. Both background jobs are started on the thread pool and not awaited, so navigation
    /// does not wait on network calls. Each call may trigger an upload if the interval allows.
    /// </summary>
    public void changeSelectedItemColors(string route, IUserInfoContainer infoContainer)
    {
        ToggleMainTest(infoContainer);
        TogglePrelimsTest(infoContainer);
        ToggleLiveClasses(infoContainer);
        ToggleStore(infoContainer);
        ToggleChat(infoContainer);
        ToggleMentoring(infoContainer);


        Task.Run(async () =>
        {
            // The returned URL is discarded here; the call matters for its measurement and
            // logging.
            await GetBestVideoUrlAsync(infoContainer);
        }).FireAndForgetSafeAsync();

        Task.Run(async () =>
        {
            await SendLogToServer(infoContainer);
        }).FireAndForgetSafeAsync();

        // Exactly one pass: an entry is selected when its route equals the given one or fits the
        // nested special case, and every other entry is cleared. For example,
        // "//Home/CourseDetails" selects Course and clears Home-less matches elsewhere.
        for (int i = 0; i < RoutesList.Count; i++)
        {
            if (route.Equals(RoutesList[i].Route) || isNestedSpecialCase(RoutesList[i].Route, route))
            {
                RoutesList[i].IsSelected = true;
            }
            else
            {
                RoutesList[i].IsSelected = false;
            }
        }
    }
}
