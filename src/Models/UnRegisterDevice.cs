/*
 * Observable pair of a device id and a reason, both change-notified strings.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Models;

public partial class UnRegisterDevice : ObservableObject
{
    [ObservableProperty]
    public partial string Device_id { get; set; }

    [ObservableProperty]
    public partial string Reason { get; set; }
}
