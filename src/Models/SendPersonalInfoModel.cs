/*
 * Observable name and email; the MVVM toolkit generates change notification for each property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Models;

public partial class SendPersonalInfoModel : ObservableObject
{
    [ObservableProperty]
    public partial string Name { get; set; }

    [ObservableProperty]
    public partial string Email { get; set; }
}
