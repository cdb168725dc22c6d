/*
 * Observable data holder for one course: text fields plus an image address with a preset default.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class Popular_Courses : ObservableObject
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
        public string created_on;

        /// <summary>
        /// Starts with a fixed image address, so the value is non-null before any assignment.
        /// </summary>
        [ObservableProperty]
        public string image_url = "https://picsum.photos/200/300?image=1";
    }
}
