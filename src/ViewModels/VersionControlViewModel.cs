/*
 * Drives the version control page, receiving device error data and an error code through Shell
 * query parameters. Skipping the version asks the login service to record the skip, refreshes the
 * stored profile and moves to the course route. Getting the update opens the Windows build
 * download link from the error data in the browser.
 */
using LantaVia.ApiService.NetworkModels;
using LantaVia.Config;
using LantaVia.Constants;
using LantaVia.Factory;
using LantaVia.ApiService.NetworkServices;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using LantaVia.Storage;

namespace LantaVia.ViewModels;

[QueryProperty(nameof(DeviceErrors), "data")]
[QueryProperty(nameof(ErrorCode), "code")]
public partial class VersionControlViewModel : ObservableObject
{
    private readonly LoginAndAuthService _loginAndAuthService;
    private readonly DatabaseFactory _databaseFactory;
    private readonly ISmallDataStorage _smallDataStorage;

    [ObservableProperty] private ErrorData? deviceErrors;

    [ObservableProperty] private String? errorCode;

    [ObservableProperty] public Configs? appConfig;


    public VersionControlViewModel(
        LoginAndAuthService service, DatabaseFactory db, ISmallDataStorage storage)
    {
        _loginAndAuthService = service;
        _databaseFactory = db;
        _smallDataStorage = storage;
        // Assigning the backing field directly raises no property change notification.
        appConfig = new Configs();
    }

    [RelayCommand]
    public async Task SkipThisVersion()
    {
        try
        {
            var result = await _loginAndAuthService.SkipThisVersion();

            // A non-success status leaves the user on this page with no message.
            if (result.Status == Status.Success)
            {
                // The profile save result is ignored, so navigation happens whether or not the
                // profile was stored.
                _ = await FetchUserInfo();
                await Shell.Current.GoToAsync(AppConstants.COURSE_ROUTE);
            }
        }
        catch (Exception e)
        {
            // Exceptions from the skip, the profile refresh or navigation are written to the
            // console and shown as a warning alert.
            Console.WriteLine(e.Message);
            await Shell.Current.DisplayAlert("Warning", e.Message, "ok");
        }
    }

    /// <summary>
    /// Phone number and ck are stored, and the profile saved, only on a successful response; a
    /// failed request returns false.
    /// </summary>
    public async Task<bool> FetchUserInfo()
    {
        var result = await _loginAndAuthService.GetPersonalInfo();
        var userInfo = result.Data;
        var didUpdate = false;
        if (userInfo != null && _databaseFactory != null)
        {
            if (result.Status == Status.Success)
            {
                _smallDataStorage.storePhoneNumber(userInfo.personal_info.mobile);
                _smallDataStorage.storeck(userInfo.personal_info.ck);
            }
        }

        if (_databaseFactory != null && userInfo != null && result.Status == Status.Success)
        {
            // The database instance is chosen by the user's mobile number and ck, and the method
            // returns whatever the save reports.
            var db = await _databaseFactory.GetDatabaseInstance(userInfo!.personal_info.mobile, userInfo!.personal_info.ck);
            didUpdate = await db.SavePersonalInfoAsync(userInfo);
        }

        return didUpdate;
    }

    [RelayCommand]
    public async Task GetNewUpdate()
    {
        // DeviceErrors must have been supplied through the data query parameter before this
        // command runs.
        await Browser.Default.OpenAsync(DeviceErrors!.Lorverix_windows_build_download_link ?? "", BrowserLaunchMode.SystemPreferred);
    }
}
