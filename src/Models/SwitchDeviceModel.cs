/*
 * Holds one device id; the toolkit generates its property from the field.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Models;

public partial class SwitchDeviceModel : ObservableObject
{
    [ObservableProperty]
    public string device_id;
}
