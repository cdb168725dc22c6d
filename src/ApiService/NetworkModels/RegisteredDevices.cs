/*
 * Describes one registered device by id, name, device id, type and OS type, with a
 * toolkit-generated change-notifying property for each public field.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class RegisteredDevices : ObservableObject
    {
        [ObservableProperty]
        public string id;

        [ObservableProperty]
        public string device_name;

        [ObservableProperty]
        public string device_id;

        [ObservableProperty]
        public string device_type;

        [ObservableProperty]
        public string device_os_type;
    }
}
