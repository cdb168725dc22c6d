/*
 * One course's details: dates as raw strings, an image address and a completion figure, each
 * behind a generated property that raises change notices.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class Your_Courses: ObservableObject
    {
        [ObservableProperty]
        public string id;
        [ObservableProperty]
        public string title;
        [ObservableProperty]
        public string details;
        [ObservableProperty]
        public string pricing_model;
        [ObservableProperty]
        public string start_date_time;
        [ObservableProperty]
        public string expiry_date_time;
        [ObservableProperty]
        public string created_on;
        /// <summary>
        /// Starts with a fixed placeholder image address, which stays unless a value is assigned.
        /// </summary>
        [ObservableProperty]
        public string image_url = "https://picsum.photos/200/300?image=0";
        [ObservableProperty]
        public string enrolled_on;
        [ObservableProperty]
        public string expires_on;
        /// <summary>
        /// Stored as a double with no bounds enforced here.
        /// </summary>
        [ObservableProperty]
        public double percentage_completed;
    }
}
