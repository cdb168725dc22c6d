/*
 * Request naming a course, a course item and a video, plus a p value, each exposed through a
 * generated change-notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class GenerateVideoMetadataRequest : ObservableObject
    {
        [ObservableProperty]
        private string course_id;

        [ObservableProperty]
        private string p;

        [ObservableProperty]
        private string video_id;

        [ObservableProperty]
        private string course_item_id;
    }
}
