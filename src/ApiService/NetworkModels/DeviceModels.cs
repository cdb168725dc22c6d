/*
 * Observable data holders for device information: DeviceChanges groups device lists, request
 * history entries, supported device names, removal reasons and two request counters, while
 * DeviceRequestHistory describes one recorded device request.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class DeviceChanges : ObservableObject
    {
        [ObservableProperty]
        public DevicesListItem[] devices;

        [ObservableProperty]
        public DeviceRequestHistory[] device_request_history;

        [ObservableProperty]
        public string[] supported_devices;

        [ObservableProperty]
        public DeviceRemoveReason[] device_remove_reason_list;

        /// <summary>
        /// Both counters start at zero until assigned, and each generated property raises
        /// PropertyChanged only when its value actually changes.
        /// </summary>
        [ObservableProperty]
        private int max_device_change_request;

        [ObservableProperty]
        private int remaining_device_change_request;
    }





    public partial class DeviceRequestHistory : ObservableObject
    {
        [ObservableProperty]
        private string id;

        [ObservableProperty]
        private string device_request_type;

        [ObservableProperty]
        private string device_name;

        [ObservableProperty]
        private string device_id;

        [ObservableProperty]
        private string device_os_type;

        [ObservableProperty]
        private string device_type;

        [ObservableProperty]
        private string created_on;

        /// <summary>
        /// Starts as "N/A", so it is non-null before any assignment.
        /// </summary>
        [ObservableProperty]
        private string access_ip = "N/A";
    }
}
