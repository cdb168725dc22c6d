/*
 * Holds four strings from an external authentication reply, three of them URLs by name; the
 * toolkit generates a change-notifying property for each public field.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class ExternalAuthResponseModel : ObservableObject
    {
        [ObservableProperty]
        public string at;

        [ObservableProperty]
        public string mains_test_series_list_url;

        [ObservableProperty]
        public string prelims_test_series_list_url;

        [ObservableProperty]
        public string login_web_url;
    }
}
