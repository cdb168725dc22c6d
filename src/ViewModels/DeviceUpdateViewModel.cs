/*
 * Observable view model that holds no properties and runs no logic.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ViewModels
{
    public partial class DeviceUpdateViewModel : ObservableObject
    {
        public DeviceUpdateViewModel()
        {
        }
    }
}
