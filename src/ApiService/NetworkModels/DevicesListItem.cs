using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LantaVia.ApiService.NetworkModels
{
    /// <summary>
    /// List item to show in devices screen in LorveRix. Essentially a representation of a user's individual registered device.
    /// </summary>
    public partial class DevicesListItem : ObservableObject
    {
        /// <summary>
        /// Parameterless constructor lets serializers create items and fill fields afterwards.
        /// </summary>
        public DevicesListItem(){}

        /// <summary>
        /// Defaults to true, so an item built without this value counts as registered.
        /// </summary>
        [ObservableProperty]
        public bool is_registered = true;

        /// <summary>
        /// The id of this device in the database.
        /// </summary>
        [ObservableProperty]
        public string id;

        /// <summary>
        /// The ID of the user this device is registered to.
        /// </summary>
        [ObservableProperty]
        public string user_id;

        /// <summary>
        /// A human-readable indetification string leftover in probably all common client types like servlet agent, safari user agent, etc.
        /// </summary>
        [ObservableProperty]
        public string user_agent;

        /// <summary>
        /// A human-readable device name based on its operating system, GPU, CPU, etc and sometimes the user.
        /// </summary>
        [ObservableProperty]
        public string device_name;

        /// <summary>
        /// A unique serial assigned to the device hardware. Note that this is not a cross platform identification.
        /// </summary>
        [ObservableProperty]
        public string device_id;

        /// <summary>
        /// The OS type of this registered device like Windows, MacOS, iOS, Android, Linux, etc
        /// </summary>
        [ObservableProperty]
        public string device_os_type;

        /// <summary>
        /// The device type like Desktop or Mobile (android and iOS)
        /// </summary>
        [ObservableProperty]
        public string device_type;

        /// <summary>
        /// An optional comment attached to this device. Used to identify a user name, or anything for the user.
        /// </summary>
        [ObservableProperty]
        public string comment;

        /// <summary>
        /// True if is the device currently logged in.
        /// </summary>
        [ObservableProperty]
        public bool is_active = false;

        /// <summary>
        /// Timestamps stay as raw strings; nothing here parses or validates their format.
        /// </summary>
        [ObservableProperty]
        public string created_on;

        [ObservableProperty]
        public string updated_on;

        /// <summary>
        /// Rows added for unused device types have no id, so only the server's own rows can be
        /// changed.
        /// </summary>
        public bool isUpdateable => !string.IsNullOrEmpty(Id);

    }
}
