/*
 * Log entry like the folder log plus a video_id; activity_type defaults to VIDEO_DOWNLOAD_START,
 * and callers set the course, item, video and time.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class VideoDownloadStartLogModel : ObservableObject
    {
        [ObservableProperty]
        private string course_id;

        [ObservableProperty]
        private string course_item_id;

        [ObservableProperty]
        private string activity_datetime;

        [ObservableProperty]
        private string activity_type = "VIDEO_DOWNLOAD_START";

        [ObservableProperty]
        private string video_id;
    }
}
