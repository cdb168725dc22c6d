/*
 * Describes one tab held in a course's tab list: its index, enabled flag, content type and title,
 * each exposed as a generated change-notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels;

public partial class TabModel : ObservableObject
{
    [ObservableProperty]
    public int index;

    [ObservableProperty]
    public bool enabled;

    [ObservableProperty]
    public string tab_content_type;

    [ObservableProperty]
    public string title;

    public TabModel() { }
}
