using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class ErrorData: ObservableObject
    {
        /// <summary>
        /// Name and email default to empty strings rather than null.
        /// </summary>
        [ObservableProperty]
        private string name = string.Empty;
        [ObservableProperty]
        private string email = string.Empty;

        /// <summary>
        /// The requesting device if the number of registered devices is not yet breached
        /// </summary>
        [ObservableProperty]
        public RegisteredDevices[] registered_devices = [];

        /// <summary>
        /// The active device that is active right now. This will be present if the number of registered devices are related. 
        /// </summary>
        [ObservableProperty]
        public RegisteredDevices[] active_devices = [];

        /// <summary>
        /// A list of reasons a device can have when it is removed using <c>ILorveRixPipeline.RemoveDeviceAsync()</c>
        /// and <c>ILorveRixPipeline.RemoveMultipleDevicesAsync()</c>
        /// </summary>
        [ObservableProperty]
        public DeviceRemoveReason[] device_remove_reason_list = [];

        /// <summary>
        /// The remaining device changes. 
        /// </summary>
        [ObservableProperty]
        public int remaining_device_change_request = 0;

        /// <summary>
        /// Nullable; null means the reply carried no value, which differs from zero.
        /// </summary>
        [ObservableProperty]
        private int? after_login_block_other_devices_login_for_minutes;

        /// <summary>
        /// Nullable string; a reply may omit it.
        /// </summary>
        [ObservableProperty]
        private string? lorverix_windows_build_download_link;
    }
}
