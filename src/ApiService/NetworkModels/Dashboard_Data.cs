/*
 * Bundles the dashboard's own courses, popular courses and announcements as arrays, each null
 * until assigned through its generated property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class Dashboard_Data: ObservableObject
    {
        [ObservableProperty]
        public Your_Courses[] your_courses;
        [ObservableProperty]
        public Popular_Courses[] popular_courses;
        [ObservableProperty]
        public Announcements[] announcements;
    }
}
