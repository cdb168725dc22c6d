/*
 * Drives the device-registration screen. It checks a device name and registers this machine under
 * an id taken from the motherboard serial, the processor id or a stored UUID, tried in that order.
 * It also loads the account's device list, unregisters, deactivates or switches devices with a
 * chosen removal reason, and logs out. Navigation fills DeviceErrors and ErrorCode from the "data"
 * and "code" query values, and setting DeviceErrors runs OnDeviceErrorsChanged, which preselects
 * the device and reason used later. The popup fields, DeviceChangeDetails and
 * SelectedReasonForRemoval are shared between the commands. db is filled asynchronously from the
 * constructor, so FetchUserInfo and LogoutTask need that to have finished.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Config;
using LantaVia.Constants;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Models;
using LantaVia.Popups;
using LantaVia.Resources.Strings;
using LantaVia.Storage;
using LantaVia.Storage.Db;
using LantaVia.Utils;

namespace LantaVia.ViewModels;

[QueryProperty(nameof(DeviceErrors), "data")]
[QueryProperty(nameof(ErrorCode), "code")]
public partial class DeviceRegistrationViewModel : ObservableObject
{
    /// <summary>
    /// Set from the "data" query value; the generated setter calls OnDeviceErrorsChanged, which
    /// derives RegisteredDevice, the reason list, the selected reason and the display strings from
    /// it.
    /// </summary>
    [ObservableProperty]
    private ErrorData deviceErrors;
    [ObservableProperty]
    private string errorCode;

    /// <summary>
    /// The first registered device from the error data; UnReisterThisDevice sends its Device_id.
    /// </summary>
    [ObservableProperty]
    private RegisteredDevices registeredDevice;


    [ObservableProperty]
    public Configs appConfig = new();

    [ObservableProperty]
    public string deviceName = "";
    [ObservableProperty]
    private DevicesListItem deviceToDeactivate;


    [ObservableProperty]
    private ObservableCollection<RegisteredDevices> activeDevices;

    [ObservableProperty]
    private ObservableCollection<DeviceRemoveReason> deviceUnRegisteredReason;
    [ObservableProperty]
    private DeviceRemoveReason selectedReasonForRemoval;
    string[] AvailableDevicesLTypes = ["C", "M", "T"];


    UniqueIdHelper uniqueIdHelper;

    /// <summary>
    /// Appends an unregistered placeholder for each supported type with no entry in Devices. For
    /// example, supported ["X","Y","Z"] with devices of type ["X"] gives X, then new Y and Z
    /// entries with Is_registered false. DeviceChangeDetails, its Devices and Supported_devices
    /// must be non-null, or this throws.
    /// </summary>
    public void AddMissingObjectsInDeviceList() {
        string[] availableDevices = DeviceChangeDetails.Supported_devices;
        var finalOfficeDevices = DeviceChangeDetails.Devices.ToList();

        var curreintRegisteredDevices = DeviceChangeDetails.Devices.Select(e => e.Device_type).ToArray();
        foreach (var officeDevice in availableDevices.Where(e => !curreintRegisteredDevices.Contains(e) 
        )) {
            finalOfficeDevices.Add(new DevicesListItem
            {
                Device_type = officeDevice,
                Is_registered = false
                
            });
        }
        // Replacing Devices on the existing object does not raise the generated notification, so
        // it is raised by hand to refresh bindings.
        DeviceChangeDetails.Devices = finalOfficeDevices.ToArray();
        OnPropertyChanged(nameof(DeviceChangeDetails) );
    }

    [ObservableProperty]
    private string deviceChangeLimitWarning = "";


    /// <summary>
    /// Shared by UnReisterThisDevice and SwitchDevice; a non-null value means a loading popup may
    /// still be showing.
    /// </summary>
    private LoadingPopup? popup;
    private ChooseDeviceRemovalReasonPopup? deviceRemovalPopup;

    private readonly LoginAndAuthService service;
    private readonly HomePageApiService homeApiService;


    IDataAccessLayer db;
    DatabaseFactory factory;
    private readonly ISmallDataStorage storage;

    public DeviceRegistrationViewModel(LoginAndAuthService service, HomePageApiService homeApiService, DatabaseFactory factory,
        ISmallDataStorage storage, UniqueIdHelper uniqueIdHelper)
{
    this.service = service;
    this.homeApiService = homeApiService;
        this.storage = storage;
        this.factory = factory;
        this.uniqueIdHelper = uniqueIdHelper;
        // setupDatabase is not awaited, so db stays null until the factory call completes after
        // the constructor returns.
        setupDatabase(factory);
}

    public async void setupDatabase(DatabaseFactory factory)
    {
        db = await factory.GetDatabaseInstance();
    }

    /// <summary>
    /// Returns false when validation fails or the server reports an error, and true otherwise,
    /// including when the response is null.
    /// </summary>
    public async Task<bool> RegisterDevice()
    {

    if (DeviceName == null || DeviceName.Equals(""))
    {
       await Shell.Current.DisplayAlert("Error", "Device Name can't be empty", "OK");
            return false;
    }

    if (DeviceName != null && DeviceName.Trim().Length == 0)
    {
        await Shell.Current.DisplayAlert("Error", "Device Name can't empty", "OK");
        return false;
    }

    // The length is measured before trimming, so " ab" (length 3, non-blank after trimming) passes
    // all three checks.
    if (DeviceName?.Length < 3)
    {
        await Shell.Current.DisplayAlert("Error", "Device Name can't be smaller than 3 characters", "OK");
        return false;
    }

        string uniqueId;

        // The first source the storage reports as working supplies the id; the stored UUID is the
        // fallback when neither hardware id works.
        if(await storage.doesMoterboardIdWork())
        {
            uniqueId = uniqueIdHelper.GetMotherboardSerialNumber()!;
        }else if(await storage.doesProcessorIdWork())
        {
            uniqueId = uniqueIdHelper.GetProcessorId()!;
        }else
        {
            uniqueId = await uniqueIdHelper.getUUIDInLast(storage);
        }

    var model = new RegisterDeviceModel(DeviceName ?? "Windows Device", uniqueId);
    var response = await service.RegisterDevice(model);
    if (response?.Status == Status.Error)
    {
        if (response.Message.ShouldMaskError() == false)
            await Shell.Current.DisplayAlert("Warning", response.Message, "Ok");
        return false;
    }

        return true;
    }



    /// <summary>
    /// Loads the account's devices, fills in the missing supported types and preselects the first
    /// removal reason; errors are shown unless masked, and exceptions are only logged.
    /// </summary>
    public async Task GetRegisteredDevices()
    {


        try
        {
            Resource<DeviceChanges?> response = await homeApiService.GetRegisteredDevices();
            var data = response.Data;
            // Formatted before any checks, so a null data object still yields the warning with an
            // empty count.
            DeviceChangeLimitWarning = string.Format(AppResources.DeviceChangingLimit, data?.Remaining_device_change_request);
            // The list is taken only when the status is success and both data and Devices are
            // present; otherwise the previous DeviceChangeDetails stays.
            if (data != null && (data.Devices != null && data.Devices.Length != -1) && response.Status == Status.Success)
            {
                DeviceChangeDetails = data;
                AddMissingObjectsInDeviceList();
            }

            // Preselecting the first reason lets ValudateTheReason pass without user input; a null
            // reason list throws here and ends in the catch.
            if((DeviceChangeDetails != null && DeviceChangeDetails.Device_remove_reason_list.Length > 0))
            {
                SelectedReasonForRemoval = DeviceChangeDetails.Device_remove_reason_list.First();
            }

            if (response.Status == Status.Error && response.Message.ShouldMaskError() == false)
            {
                await
                    Shell.Current.DisplayAlert("Warning", response.Message, "Ok");
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

    }


    /// <summary>
    /// Saves the profile to the local database only on a successful, non-null response, so db must
    /// already be set.
    /// </summary>
    public async Task FetchUserInfo()
    {
        try
        {
            var response = await service.GetPersonalInfo();
            var userInfo = response.Data;
            if (userInfo != null && response.Status == Status.Success)
            {
                await db.SavePersonalInfoAsync(userInfo);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }



    [RelayCommand]
    public async Task LogoutTask()
    {
        try
        {
            var currentLocation = Shell.Current.CurrentState.Location.OriginalString;
            var response = await service.Logout();
            // Child processes are killed and local data, storage and the database instance are
            // dropped before navigating; the database delete must run before DeleteInstance
            // discards the instance.
            if (response.Status == Status.Success)
            {
                CloseChildProcesses();
                await db.DeleteUserInfoAsync();
                storage.ClearStorage();
                factory.DeleteInstance();

                    await Shell.Current.GoToAsync("//MainPage");
            }
            else
            {
                await Shell.Current.DisplayAlert("Warning", response.Message, "OK");
            }
        }
        catch (Exception e)
        {
            // An exception whose message names the "///MainPage" route is handled by retrying
            // navigation with that route; any other failure is shown.
            if (e.Message.Contains("///MainPage"))
            {
                Console.WriteLine(e.Message);
                await Shell.Current.GoToAsync("///MainPage");
            }
            else
            {
                await Shell.Current.DisplayAlert("Warning", e.Message, "OK");
            }
        }
    }

    /// <summary>
    /// A reason must be chosen before either removal command sends a request.
    /// </summary>
    public bool ValudateTheReason()
    {
        return SelectedReasonForRemoval != null;
    }

    [RelayCommand]
    public async Task UnReisterThisDevice()
    {
        if (!ValudateTheReason())
        {
            await Shell.Current.DisplayAlert("Warning", "Select a reason", "Ok");
            return;
        }

        // An already-open loading popup is closed, then a new one is shown for this request; each
        // request clears the field once it has closed its popup.
        if (popup != null)
        {
            popup.Close();
        }
            popup = new();
            Shell.Current.ShowPopup(popup);
        // RegisteredDevice and SelectedReasonForRemoval are normally filled by
        // OnDeviceErrorsChanged.
        var requestModel = new UnRegisterDevice
        {
            Device_id = RegisteredDevice.Device_id,
            Reason = SelectedReasonForRemoval.Value,
        };
        try
        {
            var response = await service.UnRegisterDevice(requestModel);
            // The popup is closed after a response, or in the catch if the call throws.
            popup.Close();
            popup = null;
            if (response.Status == Status.Success)
            {
                // On success the registration route is loaded again, without animation.
                await Shell.Current.GoToAsync("//DeviceRegistration", false);
            }
            else if (response.Status == Status.Error && response.Message.ShouldMaskError() == false)
            {
                await
                    Shell.Current.DisplayAlert("Warning", response.Message, "Ok");
            }
        }
        catch (Exception exception)
        {
            popup?.Close();
            popup = null;
            // When the exception message names the "///DeviceRegistration" route, navigation is
            // retried with it; any other failure is shown.
            if (exception.Message.Contains("///DeviceRegistration"))
            {
                await Shell.Current.GoToAsync("///DeviceRegistration", false);
            }
            else
            {
                await
                    Shell.Current.DisplayAlert("Warning", exception.Message, "Ok");
            }
        }


    }

    [RelayCommand]
    public async Task Logout()
    {
        // Delegates to the shell's own logout rather than LogoutTask.
        await ((AppShell)Shell.Current).Logout();
    }

    [RelayCommand]
    public async Task SwitchDevice()
    {
        // Always switches to the first active device; with none the id is sent empty and the
        // server's answer is shown.
        var requestModel = new SwitchDeviceModel { Device_id = ActiveDevices?.FirstOrDefault()?.Device_id };

        if (popup != null)
        {
            popup.Close();
        }
            popup = new();
            Shell.Current.ShowPopup(popup);
        try
        {
            // The popup is closed after any response, or in the catch if the call throws.
            var response = await service.SwitchDevice(requestModel);
            popup.Close();
            popup = null;
            if (response.Status == Status.Success)
            {
                // On success the app moves to the course route.
                await Shell.Current.GoToAsync($"{AppConstants.COURSE_ROUTE}");
            }
            else if (response.Status == Status.Error && response.Message.ShouldMaskError() == false)
            {
                await
                    Shell.Current.DisplayAlert("Warning", response.Message, "Ok");
            }
        }
        catch (Exception exception)
        {
            popup?.Close();
            popup = null;
            await
                Shell.Current.DisplayAlert("Warning", exception.Message, "Ok");
        }

    }

    /// <summary>
    /// Removes the device chosen in the reason popup, then reloads the list so Devices and the
    /// change-limit warning reflect the removal.
    /// </summary>
    [RelayCommand]
    public async Task DeactivateCurrentDevice()
    {
        if (!ValudateTheReason())
        {
            await Shell.Current.DisplayAlert("Warning", "Select a reason", "Ok");
            return;
        }

        // The reason popup is closed before the request, and the field keeps its reference; the
        // second Close after the response acts on the same popup.
        if (deviceRemovalPopup != null)
        {
            deviceRemovalPopup.Close();
        }

        // DeviceToDeactivate is set by ShowDeviceDeactivationWarningDialog before the popup that
        // triggers this command is shown.
        var requestModel = new UnRegisterDevice
        {
            Device_id = DeviceToDeactivate.Device_id,
            Reason = SelectedReasonForRemoval.Value,
        };
        try
        {
            var response = await service.UnRegisterDevice(requestModel);
            deviceRemovalPopup?.Close();
            if (response.Status == Status.Success)
            {
                await GetRegisteredDevices();
            }
            else if (response.Status == Status.Error && response.Message.ShouldMaskError() == false)
            {
                await
                    Shell.Current.DisplayAlert("Warning", response.Message, "Ok");
            }
        }
        catch (Exception exception)
        {
            await
               Shell.Current.DisplayAlert("Warning", exception.Message, "Ok");
        }

    }



    /// <summary>
    /// Creates a reason popup that receives this view model and records the target device before
    /// showing it, so the popup's commands act on that device.
    /// </summary>
    [RelayCommand]
    public void ShowDeviceDeactivationWarningDialog(DevicesListItem device)
    {

        deviceRemovalPopup = new(this);
        DeviceToDeactivate = device;

        Shell.Current.ShowPopup(deviceRemovalPopup);
    }

    /// <summary>
    /// Reloads the list, then opens the removal-reason popup for the device with this id, so the
    /// removal runs on the current list through DeactivateCurrentDevice.
    /// </summary>
    public async Task FetchDevices(string id)
    {
        await GetRegisteredDevices();
        // Matches on Id rather than Device_id; with no match, no popup opens.
        var device = DeviceChangeDetails?.Devices?.FirstOrDefault(e => e.Id == id);
        if (device != null)
            ShowDeviceDeactivationWarningDialog(device);
    }

    [RelayCommand]
    public void CancelDeviceDeactivation()
    {
        // DeviceToDeactivate is cleared only when a reason popup exists.
        if (deviceRemovalPopup != null)
        {
            deviceRemovalPopup.Close();
            DeviceToDeactivate = null!;
        }
    }

    /// <summary>
    /// Kills every process named by VIEWER_NAME and PLAYER_NAME, but only the first process whose
    /// name contains LIVE_CLASS_NAME. An exception from any lookup or kill skips the remaining
    /// steps and is only written to the console.
    /// </summary>
    public void CloseChildProcesses()
    {
        try
        {
            var chromeProcesses = Process.GetProcessesByName(AppConstants.VIEWER_NAME);
            if (chromeProcesses.Length != 0)
            {
                foreach (var process in chromeProcesses)
                {
                    process.Kill();
                }
            }
            var runtimeProcesses = Process.GetProcessesByName(AppConstants.PLAYER_NAME);
            if (runtimeProcesses.Length != 0)
            {
                foreach (var process in runtimeProcesses)
                {
                    process.Kill();
                }
            }

            var liveClass = Process.GetProcesses().Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME))
                .ToArray();
            if (liveClass.Length != 0)
            {
                liveClass.First().Kill();
            }
        }
        catch (Exception ee)
        {
            Console.Write(ee.Message);
        }
    }

    [ObservableProperty]
    private DeviceChanges deviceChangeDetails;

    [ObservableProperty]
    private string changeRemainingCountString;

    [ObservableProperty]
    private string blockedDeviceDurationString;



    /// <summary>
    /// Registered devices take priority: when both arrays are non-empty, only RegisteredDevice and
    /// the reason data are set, and ActiveDevices keeps its old value. With registered devices
    /// present, the reason list must be non-empty, because First throws on an empty list.
    /// </summary>
    partial void OnDeviceErrorsChanged(ErrorData value)
    {
        if (value.Registered_devices != null && value.Registered_devices.Length > 0)
        {
            RegisteredDevice = value.Registered_devices.First();
            DeviceUnRegisteredReason = new(value.Device_remove_reason_list);
            ChangeRemainingCountString = string.Format(AppResources.RemainingDeviceChanges, value.Remaining_device_change_request);
            SelectedReasonForRemoval = value.Device_remove_reason_list.First();

        }
        else if (value.Active_devices != null && value.Active_devices.Length > 0)
        {
            ActiveDevices = new(value.Active_devices);

        }


        // Checked apart from the branches above, so the block-duration text is set whichever
        // device list is present; DeviceErrors already holds value here.
        if (DeviceErrors.After_login_block_other_devices_login_for_minutes != null)
        {
            BlockedDeviceDurationString = string.Format(AppResources.Condition2DeviceSwitch, DeviceErrors.After_login_block_other_devices_login_for_minutes);
        }


    }
}
