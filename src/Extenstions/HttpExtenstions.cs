using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Maui.Graphics;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Factory;
using LantaVia.Storage.Db;
#if WINDOWS
using Microsoft.UI;
#endif

namespace LantaVia.Extenstions;

/// <summary>
/// Helpers shared by the app's network, session and embedded-browser code; several read or navigate
/// Shell.Current and so expect a running Shell.
/// </summary>
public static class HttpExtenstions
{
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOOLWINDOW = 0x80;
    private const int SW_HIDE = 0;
    private const int SW_SHOWMINNOACTIVE = 7;

    [DllImport("user32.dll")]
    static extern int GetWindowLong(IntPtr hWnd, int nIndex);
    [DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Returns true only when the profile call succeeded, carried personal_info with both mobile
    /// and ck, and the database save reported success; in every other case nothing is stored and it
    /// returns false.
    /// </summary>
    public static async Task<bool> FetchUserInfo(LoginAndAuthService authService,Storage.ISmallDataStorage smallDataStorage,
DatabaseFactory factory)
    {
        // The database instance is requested before the network call, so a null instance still
        // costs one profile request.
        IDataAccessLayer db = await factory.GetDatabaseInstance();
        var response = await authService.GetPersonalInfo();
        var userInfo = response.Data;
        var result = false;
        if (userInfo != null && db != null && response.Status == ApiService.NetworkModels.Status.Success)
        {
            if (userInfo?.personal_info != null &&
                userInfo?.personal_info.mobile != null &&
                userInfo?.personal_info.ck != null)
            {
                // Phone number and ck go to small storage before the database save, so a failed
                // save can leave them stored while the method returns false.
                smallDataStorage.storePhoneNumber(userInfo.personal_info.mobile);
                smallDataStorage.storeck(userInfo.personal_info.ck);
                result = await db.SavePersonalInfoAsync(userInfo);
            }
        }

        return result;
    }


    /// <summary>
    /// Kills every process by these names on the machine, not only ones this app started; a process
    /// that has already exited or cannot be killed is skipped.
    /// </summary>
    public static void KillWebView2Processes()
    {
        foreach (var process in Process.GetProcessesByName("msedgewebview2"))
        {
            try
            {
                process.Kill();
            }
            catch
            {
                /* ignore */
            }
        }

        // Crash handler processes are killed after the browser processes they belong to.
        foreach (var process in Process.GetProcessesByName("crashpad_handler"))
        {
            try
            {
                process.Kill();
            }
            catch
            {
                /* ignore */
            }
        }
    }
    /// <summary>
    /// Deletes the WebView2 folder under app data recursively; any failure, such as files still
    /// locked by a live browser process, is swallowed and the folder may remain.
    /// </summary>
    public static void ClearWebData()
    {
        try
        {
            var webData =
                Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "WebView2");

            // The second argument makes the delete recursive; without it a non-empty folder
            // throws.
            if (Directory.Exists(webData)) Directory.Delete(webData, true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Any success status from the fixed address counts as online; a timeout, DNS failure or
    /// exception gives false.
    /// </summary>
    public static async Task<bool> IsInternetAvailable()
    {
        try
        {
            using var client = new HttpClient();
            var response = await client.GetAsync("https://1.1.1.1/");
            if (response.IsSuccessStatusCode)
                return true;
            else
                return false;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Blocking ping with a one-second timeout; only PingException is caught, so other exceptions
    /// reach the caller.
    /// </summary>
    public static bool IsConnectedToInternet(string hostNameOrAddress = "8.8.8.8")
    {
        try
        {
            using Ping ping = new Ping();
            PingReply reply = ping.Send(hostNameOrAddress, 1000);
            return reply.Status == IPStatus.Success;
        }
        catch (PingException)
        {
            return false;
        }
    }

    /// <summary>
    /// Opens a 1x1 window hosting a throwaway WebView because the cookie manager exists only after
    /// a WebView2 core has been created.
    /// </summary>
    public static async Task ClearWebViewCookies()
    {
        // Completed by the Loaded handler, so the method returns only after cookies are deleted
        // and the window is closed; if Loaded never fires it never returns.
#if WINDOWS
        var tcs = new TaskCompletionSource<bool>();
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            var webView = new WebView();
            var page = new ContentPage { Content = webView };
            var cookieWindow =
                new Microsoft.Maui.Controls.Window(page) { Height = 1, Width = 1, };

            webView.BackgroundColor = Microsoft.Maui.Graphics.Colors.White;
            // White default background avoids a dark flash in the tiny window while the browser
            // starts.
            webView.HandlerChanged += (s, e) =>
            {
                if (webView.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.WebView2 platformWebView)
                {
                    platformWebView.DefaultBackgroundColor =
                        Windows.UI.Color.FromArgb(255, 255, 255, 255);
                }
            };
            // Tool-window style keeps the helper window out of the taskbar and Alt+Tab, and
            // showing it minimized without activation keeps focus where it was.
            cookieWindow.Created += (s, e) =>
            {
                try
                {
                    if (s is Microsoft.Maui.Controls.Window mauiWindow &&
                        mauiWindow.Handler?.PlatformView is Microsoft.UI.Xaml.Window nativeWindow)
                    {
                        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(nativeWindow);

                        // Hide from taskbar and alt-tab
                        int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                        exStyle |= WS_EX_TOOLWINDOW;
                        SetWindowLong(hwnd, GWL_EXSTYLE, exStyle);
                        ShowWindow(hwnd, SW_SHOWMINNOACTIVE);
                    }
                }
                catch (Exception)
                {

                }
            };

            // If the native WebView2 is missing, cookies are not deleted but the window is still
            // closed and the task still completes.
            webView.Loaded += async (sender, args) =>
            {
                var platformWebView = webView.Handler?.PlatformView as Microsoft.UI.Xaml.Controls.WebView2;
                if (platformWebView is not null)
                {
                    await platformWebView.EnsureCoreWebView2Async();
                    platformWebView.CoreWebView2.CookieManager.DeleteAllCookies();
                }
                Application.Current?.CloseWindow(cookieWindow);
                tcs.SetResult(true);
            };
            // With no current Application the window never opens, Loaded never fires, and the
            // awaited task never completes.
            if (Application.Current is not null)
                Application.Current.OpenWindow(cookieWindow);
        });
        await tcs.Task;
#endif
    }

    /// <summary>
    /// Does nothing unless the response is 401; then clears small storage, user rows, child
    /// processes, the database instance and browser cookies in that order before navigating to the
    /// main page.
    /// </summary>
    public static async Task LogoutUserIfInvalidToken(
        this HttpResponseMessage message,
        Storage.ISmallDataStorage smallStorage, DatabaseFactory factory)
    {
        // Fetched before the status check so it is the same instance that DeleteInstance later
        // drops.
        IDataAccessLayer db = await factory.GetDatabaseInstance();
        if (message is not null && message.StatusCode == HttpStatusCode.Unauthorized)
        {
            smallStorage.ClearStorage();
            await db.DeleteUserInfoAsync(); //Delete the database
            Utils.GenericUtils.CloseChildProcesses(); //Kill the background process
            // Runs after DeleteUserInfoAsync because that call still uses this instance.
            factory.DeleteInstance(); //delete and remove the DAL instance
            await ClearWebViewCookies();
            await Shell.Current.GoToAsync("//MainPage");
        }
    }

    /// <summary>
    /// Throws if message is null, unlike LogoutUserIfInvalidToken, which tolerates null.
    /// </summary>
    public static string GetLogoutMessage(this HttpResponseMessage message, string altMessage)
    {
        if (message.StatusCode == HttpStatusCode.Unauthorized)
            return "You have been logged out";
        else
            return altMessage;
    }

    /// <summary>
    /// Routes known error codes to their screen by substring match; the first matching branch wins,
    /// and a route already in the current location is not pushed again, so repeat errors do not
    /// stack pages.
    /// </summary>
    public static async Task HandlePreconditionFailed(this ApiService.NetworkModels.ErrorResponse? errorString)
    {
        try
        {
            if (errorString?.Code?.Contains("D0001") == true)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("GenericDeviceErrors"))
                {
                    await Shell.Current.GoToAsync("//GenericDeviceErrors", false,
                        new Dictionary<string, object> { { "code", errorString.Code } });
                }
            }
            else if (errorString?.Code?.Contains("D0002") == true)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("DeviceRegistration"))
                {
                    await Shell.Current.GoToAsync("//DeviceRegistration", false);
                }
            }
            else if (errorString?.Code?.Contains("D0003") == true)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("GenericDeviceErrors"))
                {
                    await Shell.Current.GoToAsync("//GenericDeviceErrors", false,
                        new Dictionary<string, object> { { "data", errorString.Data ?? new() }, {"code", errorString.Code} });
                }
            }
            else if (errorString?.Code?.Contains("D0004") == true)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("DeviceMismatch"))
                {
                    await Shell.Current.GoToAsync("//DeviceMismatch", false,
                        new Dictionary<string, object> { { "data", errorString.Data ?? new() } });
                }
            }
            else if (errorString?.Code?.Contains("D0005") == true)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("GenericDeviceErrors"))
                {
                    await Shell.Current.GoToAsync("//GenericDeviceErrors", false,
                        new Dictionary<string, object> { { "code", errorString.Code } });
                }
            }
            else if (errorString?.Code?.Contains("S0004") == true)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("DeviceSwitchDetected"))
                {
                    await Shell.Current.GoToAsync("//DeviceSwitchDetected", false,
                        new Dictionary<string, object> { { "data", errorString.Data ?? new() } });
                }
            }
            else if (errorString?.Code?.Contains("D0006") == true)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("EditPersonalInfo"))
                {
                    await Shell.Current.GoToAsync("//EditPersonalInfo", false,
                        new Dictionary<string, object> { { "data", errorString.Data ?? new() },{"code",errorString.Code} });
                }
            }
            else if (errorString?.Code?.Contains("V0003") == true || errorString?.Code?.Contains("V0002") == true)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("VersionUpgrade"))
                {
                    try
                    {
                        await Shell.Current.GoToAsync("//VersionUpgrade", false,
                            new Dictionary<string, object> { { "data", errorString.Data ?? new() },{"code",errorString.Code} });
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
    /// <summary>
    /// Must list the same codes HandlePreconditionFailed routes, except D0006, which is routed but
    /// not masked.
    /// </summary>
    public static bool ShouldMaskError(this string errorString)
    {
        if (errorString?.Contains("D0001") == true)
            return true;
        if (errorString?.Contains("D0002") == true)
            return true;
        if (errorString?.Contains("D0003") == true)
            return true;
        if (errorString?.Contains("D0004") == true)
            return true;
        if (errorString?.Contains("D0005") == true)
            return true;
        if (errorString?.Contains("S0004") == true)
            return true;
        if(errorString?.Contains("V0003") == true)
            return true;
        if(errorString?.Contains("V0002") == true)
            return true;
        return false;
    }

    /// <summary>
    /// Closes the native WebView2 of each WebView reachable from MainPage through layout children
    /// and navigation stacks.
    /// </summary>
    public static class WebViewCleanup
    {
        public static void KillAllWebViews()
        {
            if (Application.Current?.MainPage is not null)
            {
                DisposeWebViewsInElement(Application.Current.MainPage);
            }
        }

        private static void DisposeWebViewsInElement(Element element)
        {
            // Direct check if this element itself is a WebView.
            if (element is WebView webView)
            {
#if WINDOWS
                if (webView.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.WebView2 underlyingWebView)
                {
                    underlyingWebView.Close();
                }
#endif
                webView.Source = null;
            }

            if (element is ILayoutController layout)
            {
                foreach (var child in layout.Children)
                {
                    if (child is Element childElement)
                    {
                        DisposeWebViewsInElement(childElement);
                    }
                }
            }


            // Pages in a navigation stack are not layout children, so the stack is walked
            // separately.
            if (element is NavigationPage navPage && navPage.Navigation is not null)
            {
                foreach (var page in navPage.Navigation.NavigationStack)
                {
                    DisposeWebViewsInElement(page);
                }
            }
        }
    }
    }
