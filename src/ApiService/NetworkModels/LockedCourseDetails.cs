/*
 * Holds text, subtitle and link strings; each starts as an empty string, so reads return empty
 * rather than null until set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class LockedCourseDetails : ObservableObject
    {
        [ObservableProperty]
        public string text = string.Empty;

        [ObservableProperty]
        public string subtitle = string.Empty;

        [ObservableProperty]
        public string link = string.Empty;
    }
}
