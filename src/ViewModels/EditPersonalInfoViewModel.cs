/*
 * Lets a user correct their name and email after navigation supplies an error payload and an error
 * code as query parameters, and OnNavigatedTo copies the name and email from that payload into the
 * bound fields. SendUserInfo validates the name and then the email, stopping at the first failure
 * with an alert, then shows a loading popup while it submits. On success it fetches personal info
 * again and moves to the course route. Logout signs out through the auth service, and only when
 * the internet is reachable does it clear local user data and return to the main page. Server and
 * exception messages appear as alerts unless ShouldMaskError reports them as masked.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Views;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Config;
using LantaVia.Constants;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Popups;
using LantaVia.Storage;
using LantaVia.Storage.Db;
using LantaVia.Utils;

namespace LantaVia.ViewModels
{
    [QueryProperty(nameof(PersonalInfoError), "data")]
    [QueryProperty(nameof(ErrorCode), "code")]
    public partial class EditPersonalInfoViewModel : ObservableObject
    {
        private readonly LoginAndAuthService authService;
        private readonly ISmallDataStorage smallDataStorage;
        private readonly DatabaseFactory checkoutDatabaseFactory;

        [ObservableProperty] public ErrorData personalInfoError;
        [ObservableProperty] public string errorCode;
        [ObservableProperty] public string fullName;
        [ObservableProperty] public string userEmail;
        [ObservableProperty] public Configs appConfig;
        /// <summary>
        /// One popup instance serves every submission; SendUserInfo opens it and closes it on every
        /// path after the submit call.
        /// </summary>
        private readonly LoadingPopup Popup;

        public EditPersonalInfoViewModel(LoginAndAuthService loginApiService, ISmallDataStorage smallStorage,
            DatabaseFactory db)
        {
            authService = loginApiService;
            smallDataStorage = smallStorage;
            checkoutDatabaseFactory = db;
            fullName = string.Empty;
            userEmail = string.Empty;
            appConfig = new Configs();
            Popup = new LoadingPopup();

        }

        /// <summary>
        /// The checks run in order (empty, whitespace only, no '@', no '.'), and the first failing
        /// check picks the message, so "user@mail" passes the '@' check and fails on the dot. Only
        /// whether the characters are present is checked.
        /// </summary>
        public async Task<bool> basicValidateEmail()
        {
            var error = string.Empty;
            if (UserEmail.Length == 0)
                error = "Empty email is not allowed";
            else if (UserEmail.AsSpan().IsWhiteSpace())
                error = "Empty email is not allowed";
            else if (!UserEmail.Contains("@"))
                error = "invalid email format. Email must contain @";
            else if (!UserEmail.Contains("."))
                error = "invalid email format. Email must contain '.'(dot)";
            else
                return true;

            // The alert is marshalled to the main thread, so the method can be called from a
            // background continuation; false is returned only after the alert is dismissed.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.DisplayAlert("Validation error", error, "OK");
            });

            return false;
        }

        /// <summary>
        /// Follows the same pattern as the email check: an empty or whitespace-only name shows one
        /// alert and returns false, and anything else returns true.
        /// </summary>
        public async Task<bool> validateFullName()
        {
            var error = string.Empty;
            if (FullName.Length == 0)
                error = "Empty name is not allowed";
            else if (FullName.AsSpan().IsWhiteSpace())
                error = "Empty name is not allowed";
            else
                return true;

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.DisplayAlert("Validation error", error, "OK");
            });
            return false;
        }

        [RelayCommand]
        public async Task Logout()
        {
            // The database instance is obtained before the remote logout, whatever that call
            // returns.
            var dbInstance = await checkoutDatabaseFactory.GetDatabaseInstance(null, null);
            var logoutResult = await authService.Logout();
            if (logoutResult.Status == Status.Success)
            {
                try
                {
                    // Local cleanup runs only when the internet is reachable; otherwise the user
                    // stays on this page with local data intact and sees no alert.
                    var connected = await Connectivity.Current.IsInternetReachableQuickCascadingAsync();
                    if (connected)
                    {
                        // The stored user info is deleted while the instance is still held, and
                        // only then is the factory told to discard it. The "//" route replaces the
                        // navigation stack rather than pushing onto it.
                        GenericUtils.CloseChildProcesses();
                        await dbInstance.DeleteUserInfoAsync();
                        smallDataStorage.ClearStorage();
                        checkoutDatabaseFactory.DeleteInstance();
                        await Shell.Current.GoToAsync("//MainPage");
                    }
                }
                catch (Exception e)
                {
                    // A failure during cleanup is only written to the console, so steps after the
                    // failing one are skipped silently.
                    Console.WriteLine(e.Message);
                }
            }
            else if (!logoutResult.Message.ShouldMaskError())
            {
                await Shell.Current.DisplayAlert("Warning", logoutResult.Message, "OK");
            }
        }

        [RelayCommand]
        public async Task SendUserInfo()
        {
            try
            {
                // The name is checked before the email, so one attempt shows at most one
                // validation alert.
                if (!await validateFullName()) return;
                if (!await basicValidateEmail()) return;
                // The popup appears only after both validations pass.
                Shell.Current.CurrentPage.ShowPopup(Popup);
                var resource = await authService.SendUserInfo(FullName, UserEmail);

                if (resource.Status == Status.Success)
                {
                    // The popup is closed before the follow-up fetch, so GetPersonalInfo runs
                    // without it.
                    Popup.Close();
                    // Navigation happens only if this refreshed fetch succeeds; any status other
                    // than Error or Success neither alerts nor navigates.
                    var personalInfo = await authService.GetPersonalInfo();
                    if (personalInfo.Status == Status.Error)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            if (!personalInfo.Message.ShouldMaskError())
                                await Shell.Current.DisplayAlert("Validation error", personalInfo.Message, "OK");
                        });
                    }
                    else if (personalInfo.Status == Status.Success)
                        await Shell.Current.GoToAsync(AppConstants.COURSE_ROUTE);
                }
                else
                {
                    Popup.Close();
                    // A failed submit whose status is not Error closes the popup and shows
                    // nothing.
                    if (resource.Status == Status.Error)
                    {
                        var errorMessage = resource.Message;
                        if (!errorMessage.ShouldMaskError())
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await Shell.Current.DisplayAlert("Validation error", errorMessage, "OK");
                            });
                    }
                }
            }
            catch (Exception e)
            {
                Popup.Close();
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (!e.Message.ShouldMaskError())
                        await Shell.Current.DisplayAlert("Error", e.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Expects PersonalInfoError to have been set from the "data" query parameter before this
        /// runs.
        /// </summary>
        public void OnNavigatedTo()
        {
            FullName = PersonalInfoError.Name;
            UserEmail = PersonalInfoError.Email;
        }
    }
}
