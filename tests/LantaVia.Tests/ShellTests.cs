/*
 * Checks the app shell: sidebar entries and the flags that hide them, the visit log and periodic
 * log uploads, support and FAQ links, saving and uploading logs, the logout paths, version
 * upgrade, profile completion, the DNS setting and the remaining side pages. Tests drive the
 * sidebar through TapMenu, which taps a flyout row by its title, and read outcomes from the stub
 * server's logs and uploads, from App.Opened and from dialog logs. WithInfo and finally blocks put
 * back profile fields, seed data and server limits a test changes, since the server carries them
 * into later tests.
 */
using System.Text.Json.Nodes;
using CommunityToolkit.Maui.Views;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Host;
using LantaVia.Popups;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;
using LantaVia.ViewSpecificModels;
using LantaVia.Views;
using LantaVia.Views.CorePages;

namespace LantaVia.Tests;

/// <summary>
/// Jobs 5-14: the sidebar, the visit and periodic log uploads, support and FAQ, saving and
/// uploading logs, log out, version upgrade, profile completion, settings and the side pages.
/// </summary>
public class ShellTests : AppTest
{
    NavigationViewModel Nav => App.Services.GetRequiredService<NavigationViewModel>();

    /// <summary>
    /// Reads the labels of the flyout section, skipping row 0.
    /// </summary>
    List<string> MenuTitles() => App.Screen().Single(s => s.Title == "flyout").Nodes
        .Where(n => n.Row != 0 && n.Element is Label).Select(n => ((Label)n.Element).Text).ToList();

    /// <summary>Taps the visible sidebar entry with this title, as a user clicks it.</summary>
    void TapMenu(string title) => Tap("", App.Screen().Single(s => s.Title == "flyout").Nodes
        .First(n => n.Row != 0 && n.Element is Label { Text: var t } && t == title).Row);

    /// <summary>A log file as the app's file sink writes it, so the log zips have something to take.</summary>
    void WriteAppLog() => File.WriteAllText(Path.Combine(DataDir, $"log-{DateTime.Now:yyyyMMdd}.txt"), "2026-12-13 [WRN] mirror slow\n");

    /// <summary>Runs body with the seed student's server-side profile overridden, then restores it.</summary>
    static async Task WithInfo(JsonObject overrides, Func<Task> body)
    {
        var info = Server.Students[0].Info;
        // Clones are needed because a JsonNode that already has a parent cannot be placed in
        // another object.
        var saved = overrides.Select(p => p.Key).ToDictionary(k => k, k => info[k]?.DeepClone());
        foreach (var (k, v) in overrides) info[k] = v?.DeepClone();
        try { await body(); }
        finally { foreach (var (k, v) in saved) if (v is null) info.Remove(k); else info[k] = v; }
    }

    // Job 5
    [Fact]
    public async Task Sidebar_lists_the_students_entries_highlights_the_current_route_and_a_tap_navigates()
    {
        await SignIn();
        await UntilPage<Courses>();
        Assert.Equal(["Home", "Live Classes", "Mains Test", "Prelims Test", "All Courses", "Chat", "Notifications", "Notice Board",
            "Device Registration", "Customer Support", "Mentoring", "FAQ", "My Account", "Download Logs", "Upload Logs", "Settings"], MenuTitles());
        // At sign-in only the Course route is highlighted.
        Assert.True(Nav.RoutesList!.Single(i => i.Route == "//Course").IsSelected);

        TapMenu("Notice Board");
        await UntilPage<NoticeBoard>();
        // After the tap, exactly one route is selected.
        Assert.Equal(["//NoticeBoard"], Nav.RoutesList!.Where(i => i.IsSelected).Select(i => i.Route));
    }

    [Fact]
    public async Task Sidebar_hides_the_entries_whose_flags_are_off_and_keeps_the_Store_name_when_none_is_given()
    {
        await WithInfo(new JsonObject
        {
            ["mains_test"] = false, ["live_class"] = false, ["all_courses"] = false, ["chat"] = false, ["mentoring"] = false,
            ["mcq_test_integration_type"] = "ON_LORVERIX", ["all_courses_tab_name"] = null,
        }, async () =>
        {
            await SignIn();
            await UntilPage<Courses>();
            Assert.Equal(["Home", "Notifications", "Notice Board", "Device Registration", "Customer Support", "FAQ", "My Account",
                "Download Logs", "Upload Logs", "Settings"], MenuTitles());
            // A null tab name leaves the Store entry under its default title.
            Assert.Equal("Store", Nav.RoutesList!.Single(i => i.Route == "//Store").Title);
        });
    }

    // Job 6
    [Fact]
    public async Task First_menu_tap_posts_the_visit_log_uploads_its_zip_and_every_tap_refreshes_a_config_that_is_due()
    {
        await SignIn();
        await UntilPage<Courses>();
        var before = Server.UserLogs.Keys.ToHashSet();
        var waits = new List<string>();
        PopupHost.Shown += Record;
        // A local function, so it can be attached above its own declaration and detached in
        // finally.
        void Record(Popup p) => waits.Add(p.GetType().Name);
        try
        {
            TapMenu("Notice Board");
            await UntilPage<NoticeBoard>();
            await Until(() => Nav.AppConfig!.LastRefreshed != null);
        }
        finally { PopupHost.Shown -= Record; }

        // The first menu tap created exactly one new visit log.
        var id = Assert.Single(Server.UserLogs.Keys.Except(before));
        // The log moved through statuses 0, 1 and 2 in that order.
        Assert.Equal([0, 1, 2], Server.UserLogs[id].Select(l => (int)l["UserLogStatus"]!));
        var zip = Server.Uploads.Values.Single(u => u.LogId == id);
        Assert.NotNull(zip.Data);
        Assert.Contains(nameof(PleaseWaitDialog), waits);

        TapMenu("My Account");
        await UntilPage<MyAccount>();
        // A second tap posts no second visit log.
        Assert.Single(Server.UserLogs.Keys.Except(before));

        // A config that is due again, as after a refresh that failed, is refreshed on the next tap.
        Nav.AppConfig!.LastRefreshed = null;
        TapMenu("Notice Board");
        await Until(() => Nav.AppConfig!.LastRefreshed != null);
    }

    // Job 7
    [Fact]
    public async Task Navigation_uploads_the_logs_when_the_interval_has_passed_and_picks_the_best_mirror()
    {
        WriteAppLog();
        var storage = App.Services.GetRequiredService<ISmallDataStorage>();
        // Counts log zips for the seed student that carry data.
        int LogZips() => Server.Uploads.Values.Count(u => u.Kind == "logs" && u.Data != null && u.StudentId == "stu-1001");
        var start = LogZips();
        await SignIn();
        await UntilPage<Courses>();
        // Sign-in alone triggers an upload and records the send time.
        await Until(() => LogZips() > start);
        Assert.NotNull(await storage.getLastLogSent());
        // The mirror test must settle on a URL under the server's own base.
        await Until(() => App.Services.GetRequiredService<IUserInfoContainer>().getMirrorTestInfo()?.BestUrl is { } u && u.StartsWith(Server.BaseUrl.TrimEnd('/')));
        await Quiet();

        // The seed's interval is 4 hours: 3 hours after the last send nothing goes, 5 hours after it does.
        await storage.storeLastLogSent(DateTime.Now.AddHours(-3));
        var sent = LogZips();
        await GoTo("//Notifications");
        await UntilPage<Notifications>();
        Assert.Equal(sent, LogZips());
        await storage.storeLastLogSent(DateTime.Now.AddHours(-5));
        await GoTo("//Settings");
        await Until(() => LogZips() > sent);
    }

    // Job 8
    [Fact]
    public async Task Support_and_FAQ_open_the_students_pages_and_without_a_URL_show_Currently_Unavailable()
    {
        await SignIn();
        await UntilPage<Courses>();
        TapMenu("Customer Support");
        TapMenu("FAQ");
        // Both taps open their URLs, in tap order.
        await Until(() => App.Opened.Uris.Count >= 2);
        Assert.Equal([Server.BaseUrl + "support/", Server.BaseUrl + "faq/"], App.Opened.Uris);

        await WithInfo(new JsonObject { ["support_url"] = "", ["faq_url"] = "" }, async () =>
        {
            // Reloads the profile so the empty URLs take effect before the taps.
            await App.Services.GetRequiredService<LoginAndAuthService>().GetPersonalInfo();
            TapMenu("Customer Support");
            await Until(() => LastAlert().Contains("Currently Unavailable"));
            TapMenu("FAQ");
            await Until(() => App.Dialogs.Log.Count(l => l.Contains("Currently Unavailable")) == 2);
        });
        // Neither empty URL opened anything.
        Assert.Equal(2, App.Opened.Uris.Count);
    }

    // Job 9
    [Fact]
    public async Task Save_logs_writes_the_zip_and_Upload_logs_puts_it_behind_the_wait_popup()
    {
        WriteAppLog();
        await SignIn();
        await UntilPage<Courses>();
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // The zips already present are noted so the new one can be told apart and deleted.
        var before = Directory.GetFiles(documents, $"log_{Phone}_*.zip");
        TapMenu("Download Logs");
        await Until(() => Directory.GetFiles(documents, $"log_{Phone}_*.zip").Length > before.Length);
        await Quiet();
        var saved = Directory.GetFiles(documents, $"log_{Phone}_*.zip").Except(before).ToList();
        using (var zip = System.IO.Compression.ZipFile.OpenRead(saved.Last()))
            Assert.Contains(zip.Entries, e => e.Name.StartsWith("log-"));
        saved.ForEach(File.Delete);

        var uploads = Server.Uploads.Count;
        TapMenu("Upload Logs");
        await Until(() => LastAlert().Contains("Upload file successful"));
        Assert.True(Server.Uploads.Count > uploads);
        await Quiet();
        Assert.Empty(PopupHost.Open);
    }

    // Job 10
    [Fact]
    public async Task Logout_from_the_sidebar_clears_the_session_and_a_restart_stays_on_MainPage()
    {
        await SignIn();
        await UntilPage<Courses>();
        App.Dialogs.AlertAnswers.Enqueue(true);
        Tap("LogoutRow");
        await UntilPage<MainPage>();
        Assert.Contains("Are you sure you want to logout?", LastAlert());
        // Logout clears the stored token, so a restart must stay on MainPage.
        Assert.Null(await App.Services.GetRequiredService<ISmallDataStorage>().GetToken());
        Restart();
        await UntilPage<MainPage>();
        // A short pause so that any late redirect after the restart would show before the check.
        await Task.Delay(500);
        Assert.IsType<MainPage>(Page);
    }

    [Fact]
    public async Task Logout_page_profile_page_and_device_pages_log_out_and_a_401_logs_out_with_its_message()
    {
        var storage = App.Services.GetRequiredService<ISmallDataStorage>();
        async Task SignedInAt(string route)
        {
            await SignIn();
            await UntilPage<Courses>();
            await GoTo(route);
            // Waits until the shell is at the route before the logout control is used.
            await Until(() => App.Shell.CurrentState.Location.OriginalString == route);
        }
        async Task LoggedOut()
        {
            await UntilPage<MainPage>();
            Assert.Null(await storage.GetToken());
            // Logging out clears secure storage, and off Windows that holds the device id; the laptop keeps its id.
            await SecureStorage.SetAsync("DeviceId", SeedLaptop);
        }

        await SignedInAt("//Logout");
        Tap("Logout");
        await LoggedOut();

        await SignedInAt("//DeviceRegistration");
        Tap("logoutButton");
        await LoggedOut();

        await SignedInAt("//DeviceRegistration");
        // Runs the logout command directly, not through a button.
        CatchingContext.Run(() => ((DeviceRegistrationViewModel)Page.BindingContext).LogoutCommand.Execute(null));
        await LoggedOut();

        var student = Server.Students[0];
        var email = student.Email;
        student.Email = "";
        try
        {
            await SignIn();
            await UntilPage<EditPersonalInfo>();
            Tap("Logout");
            await LoggedOut();
        }
        finally { student.Email = email; }

        await SignIn();
        await UntilPage<Courses>();
        // A token the server will not accept turns the next call into a 401, which logs out and
        // shows its message.
        await storage.StoreToken("not-a-token");
        await GoTo("//Home");
        await LoggedOut();
        await Until(() => LastAlert().Contains("You have been logged out"));
    }

    // Job 11
    [Fact]
    public async Task Version_upgrade_opens_the_new_build_link_and_skipping_goes_on_to_the_courses()
    {
        var min = Server.MinVersion;
        // Raises the minimum so sign-in stops on the upgrade page.
        Server.MinVersion = 251204;
        try
        {
            await SignIn();
            await UntilPage<VersionUpgrade>();
            Tap("Get New Update");
            await Until(() => App.Opened.Uris.Any(u => u.EndsWith("/downloads/LantaVia-setup.exe")));
            Tap("Skip This Version");
            await UntilPage<Courses>();
        }
        finally
        {
            Server.MinVersion = min;
            // Skipping is recorded on the student, so it is cleared for later tests.
            Server.Students[0].SkippedVersion = null;
        }
    }

    // Job 12
    [Fact]
    public async Task Incomplete_profile_opens_EditPersonalInfo_prefilled_and_sending_it_goes_on_to_the_courses()
    {
        var student = Server.Students[0];
        var email = student.Email;
        student.Email = "";
        try
        {
            await SignIn();
            await UntilPage<EditPersonalInfo>();
            // The form is filled from the server profile.
            Assert.Equal("Asha Verma", ((Entry)App.Find("fullNameEntry")).Text);
            Type("emailEntry", "asha.new@example.com");
            Tap("Submit");
            await UntilPage<Courses>();
            Assert.Equal("asha.new@example.com", student.Email);
        }
        finally { student.Email = email; }
    }

    // Job 13
    [Fact]
    public async Task Settings_DNS_toggle_asks_for_administrator_rights_where_WMI_is_missing()
    {
        await SignIn();
        await UntilPage<Courses>();
        TapMenu("Settings");
        await UntilPage<Settings>();
        Tap("Toggle DNS");
        await Until(() => LastAlert().Contains("Run as Administrator to toggle DNS settings"));
        // The switch stays off after the refusal.
        Assert.False(((Switch)App.Find("dnsSwitch")).IsToggled);
    }

    // Job 14
    [Fact]
    public async Task Notice_board_opens_an_announcements_link_as_given_and_Home_shows_the_dashboard()
    {
        var notice = Server.Seed["announcements"]![1]!;
        var link = notice["details"]!.GetValue<string>();
        // The query holds %26, and the test expects the link opened exactly as given, without
        // re-encoding.
        var query = Server.BaseUrl + "notices/search/?q=gs%26csat+2026";
        notice["details"] = query;
        try
        {
            await SignIn();
            await UntilPage<Courses>();
            await GoTo("//NoticeBoard");
            await UntilPage<NoticeBoard>();
            Tap("Open Link", 1);
            // The first announcement opens its own link.
            await Until(() => App.Opened.Uris.Contains(Server.BaseUrl + "notices/new-batch/"));
            Tap("Open Link", 2);
            await Until(() => App.Opened.Uris.Count == 2);
            Assert.Equal(query, App.Opened.Uris.Last());
        }
        finally { notice["details"] = link; }

        await GoTo("//Home");
        await UntilPage<Home>();
        // Home lists two courses.
        Assert.Equal(2, ((CollectionView)App.Find("yourCoursesList")).ItemsSource.Cast<object>().Count());
        await GoTo("//MyAccount");
        await UntilPage<MyAccount>();
    }

    [Fact]
    public async Task Store_and_Chat_load_their_web_pages_with_the_token_and_Notifications_dismiss_on_the_server()
    {
        await SignIn();
        await UntilPage<Courses>();
        var container = App.Services.GetRequiredService<IUserInfoContainer>();
        var token = await App.Services.GetRequiredService<ISmallDataStorage>().GetToken();

        TapMenu("All Courses");
        await UntilPage<Store>();
        // Store loads the server's store page, and the container holds the same token for it.
        Assert.Equal(Server.BaseUrl + "web/store/", ((UrlWebViewSource)((WebView)App.Find("webview")).Source).Url);
        Assert.Equal(token, container.getExternalToken());

        TapMenu("Chat");
        await UntilPage<Chat>();
        // Chat sets the container's URL and token rather than a web view source checked here.
        Assert.Equal(Server.BaseUrl + "chat/", container.getExternalUrl());
        Assert.Equal(token, container.getExternalToken());

        var dismissed = Server.Students[0].DismissedNotifications;
        try
        {
            TapMenu("Notifications");
            await UntilPage<Notifications>();
            Tap("Dismiss", 1);
            // Dismissal is recorded on the server, and the list drops to two items.
            await Until(() => dismissed.Contains("n1"));
            await Until(() => ((CollectionView)App.Find("notificationsList")).ItemsSource.Cast<object>().Count() == 2);
        }
        finally { dismissed.Clear(); }
    }
}
