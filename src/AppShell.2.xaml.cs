/*
 * Handles taps on the shell's menu items. Each tap carries a string parameter. Most strings are
 * used directly as navigation routes. Five keywords instead trigger in-app actions: opening the
 * support or FAQ page in the browser, saving compressed logs, uploading compressed logs, or
 * logging out after a confirmation. Every action except logout first checks internet reachability
 * and stops with a warning when it fails. The handler relies on class fields for user info, the
 * database, log compression, the log API, the small store and the wait popup.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Extenstions;
using LantaVia.Popups;
using LantaVia.Storage.Db;
using LantaVia.Utils;
using LantaVia.Views;

namespace LantaVia
{
    public partial class AppShell : Shell
    {
        private async void OnMenuItemClicked(object sender, EventArgs e)
        {
            // The cast throws when the event args are not TappedEventArgs. A non-string parameter
            // becomes null, and then the tap does nothing.
            var query = ((TappedEventArgs)e).Parameter as string;
            if (query != null)
            {
                // Matching is by substring, so a route such as "//FaqDetails" would also be caught
                // here. Only strings with none of the five keywords reach GoToAsync.
                if (!(query?.Contains("Logout") ?? false) && !(query?.Contains("CustomerSupport") ?? false) &&
                    !(query?.Contains("Faq") ?? false) && !(query?.Contains("DownloadLogs") ?? false) &&
                    !(query?.Contains("UploadLogs") ?? false))
                {
                    await Shell.Current.GoToAsync(query);
                }
                else
                {
                    // Branches are tested in this order, so a string containing several keywords
                    // runs only the first match. The final else is reached only for strings
                    // containing "Logout".
                    if (query?.Contains("CustomerSupport") ?? false)
                    {
                        // Checked before reading any URL, so an offline user gets the warning
                        // rather than a browser page that cannot load.
                        if (!await Connectivity.Current.IsInternetReachableQuickCascadingAsync())
                        {
                            await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
                            return;
                        }
                        else
                        {
                            // Support uses the in-memory user info, while the log branches read it
                            // from the database. The URL must be non-empty, otherwise the fallback
                            // contact alert is shown.
                            var userInfo = userInfoContainer.getUserInfo();
                            if (userInfo != null && !string.IsNullOrEmpty(userInfo.personal_info?.support_url))
                            {
                                await Browser.Default.OpenAsync(userInfo?.personal_info?.support_url ?? "",
                                    BrowserLaunchMode.SystemPreferred);
                            }
                            else
                            {
                                await Shell.Current.DisplayAlert("Currently Unavailable",
                                    "Please contact: +1-555-0100", "OK");
                            }
                        }
                    }
                    else if (query?.Contains("Faq") ?? false)
                    {
                        if (!await Connectivity.Current.IsInternetReachableQuickCascadingAsync())
                        {
                            await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
                            return;
                        }
                        else
                        {
                            var userInfo = userInfoContainer.getUserInfo();
                            // Mirrors the support branch, but with the FAQ URL.
                            if (userInfo is not null && !string.IsNullOrEmpty(userInfo.personal_info?.faq_url))
                            {
                                await Browser.Default.OpenAsync(userInfo.personal_info?.faq_url ?? "",
                                    BrowserLaunchMode.SystemPreferred);
                            }
                            else
                            {
                                await Shell.Current.DisplayAlert("Currently Unavailable",
                                    "Please contact: +1-555-0100", "OK");
                            }
                        }
                    }
                    else if (query?.Contains("DownloadLogs") ?? false)
                    {
                        if (!await Connectivity.Current.IsInternetReachableQuickCascadingAsync())
                        {
                            await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
                            return;
                        }
                        else
                        {
                            // The user's mobile number names the log archive, with "Default" used
                            // when no user info or number is stored.
                            var dataAccessLayer = await db.GetDatabaseInstance();
                            var userInfo = await dataAccessLayer.GetUserInfoAsync();
                            // When no compressor is set, the tap ends silently with no alert.
                            if (logFileCompressor != null)
                                await logFileCompressor.CompressAndSaveLatestLogs(userInfo?.personal_info?.mobile ??
                                                                                  "Default");
                        }
                    }
                    else if (query?.Contains("UploadLogs") ?? false)
                    {
                        if (!await Connectivity.Current.IsInternetReachableQuickCascadingAsync())
                        {
                            await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
                            return;
                        }
                        else
                        {
                            // Only the upload branch catches exceptions, so any failure in the
                            // steps below ends in an error alert that shows the exception message.
                            try
                            {
                                var dataAccessLayer = await db.GetDatabaseInstance();
                                var userInfo = await dataAccessLayer.GetUserInfoAsync();

                                if (logFileCompressor != null)
                                {
                                    // The wait popup is closed at the end of this block, or by the
                                    // catch when an await below throws.
                                    Shell.Current.CurrentPage.ShowPopup(pleaseWaitDialog);
                                    // Silent mode is passed here because the wait popup is already
                                    // showing.
                                    var logfilePath = await logFileCompressor.CompressAndSaveLatestLogsAndReturnPath(
                                        userInfo?.personal_info?.mobile ?? "Default",
                                        LogFileCompressor.CompressLogMode.Silent);

                                    // The upload goes ahead only when the response exists, has
                                    // data and reports Success. Otherwise its message, which may
                                    // be null, is shown as an error.
                                    var presignedUploadUrl = await userLogApiService.GetFileUploadPresignedUrl();
                                    if (presignedUploadUrl != null && presignedUploadUrl.Data != null &&
                                        presignedUploadUrl.Status == Status.Success)
                                    {
                                        // The archive goes to the presigned URL from the previous
                                        // call, so the order of these two calls is fixed.
                                        var uploadResponse = await userLogApiService.UploadLogFiles(logfilePath,
                                            presignedUploadUrl.Data.Url);
                                        if (uploadResponse.Status == Status.Success)
                                        {
                                            await Shell.Current.DisplayAlert("Information", "Upload file successful",
                                                "OK");
                                            // The send time is stored in local time and only after
                                            // a successful upload, so failed attempts leave the
                                            // previous value.
                                            await smallStore.storeLastLogSent(DateTime.Now);
                                        }
                                        else
                                        {
                                            await Shell.Current.DisplayAlert("Information", uploadResponse.Message,
                                                "OK");
                                        }
                                    }
                                    else
                                    {
                                        await Shell.Current.DisplayAlert("Error", presignedUploadUrl?.Message, "OK");
                                    }

                                    // The popup closes after the result alert has been dismissed,
                                    // because DisplayAlert is awaited above.
                                    pleaseWaitDialog?.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                pleaseWaitDialog?.Close();
                                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
                            }
                        }
                    }
                    else
                    {
                        // DisplayAlert returns true only when "Yes, Logout" is chosen. Choosing
                        // "No, Stay Logged in" leaves the session untouched.
                        var abc = await Shell.Current.DisplayAlert("Confirmation?",
                            "Are you sure you want to logout?", "Yes, Logout", "No, Stay Logged in");
                        if (abc)
                        {
                            await Logout();
                        }
                    }
                }
            }
        }
    }
}
