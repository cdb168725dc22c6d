/*
 * Log entry whose activity_type starts as FOLDER_OPEN; callers fill in the course, item and time
 * before sending it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class FolderLogModel : ObservableObject
    {
        [ObservableProperty]
        private string course_id;

        [ObservableProperty]
        private string course_item_id;

        /// <summary>
        /// Kept as a string, so the date format is whatever the caller writes.
        /// </summary>
        [ObservableProperty]
        private string activity_datetime;

        [ObservableProperty]
        private string activity_type = "FOLDER_OPEN";
    }
}
