/*
 * Describes one course folder entry, with its state, progress counts and expiry, as observable
 * properties; each marked field backs a generated property, such as Is_published from
 * is_published, whose setter raises change events only when the value differs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
 
namespace LantaVia.ApiService.NetworkModels
{
    public partial class CourseFolderItem : ObservableObject
    {
        /// <summary>
        /// The fields are public, so assigning one directly bypasses the generated property and
        /// raises no change event.
        /// </summary>
        [ObservableProperty]
        public string id;
        [ObservableProperty]
        public string course_id;
        [ObservableProperty]
        public string folder_name;
        [ObservableProperty]
        public string item_type;
        [ObservableProperty]
        public string item_content_id;
        [ObservableProperty]
        public bool? is_active;
        /// <summary>
        /// These initializers start their nullable flags at false rather than null and start_date
        /// at an empty string; the other fields start null or zero.
        /// </summary>
        [ObservableProperty]
        public bool? is_published = false;
        [ObservableProperty]
        public string start_date = string.Empty;
        [ObservableProperty]
        public bool? is_demo_content = false;
        [ObservableProperty]
        public bool? is_downloaded = false;
        [ObservableProperty]
        public bool? is_download_paused;
        [ObservableProperty]
        public bool? is_partial_downloaded = false;
        [ObservableProperty]
        public DateTime? created_on;
        [ObservableProperty]
        public string last_accessed;
        [ObservableProperty]
        public string published_on;
        [ObservableProperty]
        public double percentage_completed;
        [ObservableProperty]
        public int watch_duration_in_seconds;
        [ObservableProperty]
        public int child_item_count;
        [ObservableProperty]
        public double opens_count;
        [ObservableProperty]
        public string expiry_date;
        [ObservableProperty]
        public bool? has_expired;
        [ObservableProperty]
        public bool? expiry_extend_request_allowed;
        [ObservableProperty]
        public Data data;
    }
}
