using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace LantaVia.ApiService.NetworkModels
{
    /// <summary>
    /// The device remove reason to send in server calls.
    /// </summary>
    public partial class DeviceRemoveReason : ObservableObject
    {
        /// <summary>
        /// Key and value start out null; no default is given, unlike the string fields in
        /// ErrorData.
        /// </summary>
        [ObservableProperty]
        public string key;

        [ObservableProperty]
        public string value;
    }
}
