/*
 * Holds one announcement as plain string fields, dates included; each gets a generated property
 * that raises change notices when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class Announcements: ObservableObject
    {
        [ObservableProperty]
        public string id;
        [ObservableProperty]
        public string language;
        [ObservableProperty]
        public string title;
        [ObservableProperty]
        public string details;
        /// <summary>
        /// Dates stay raw text; nothing here parses, checks or orders them.
        /// </summary>
        [ObservableProperty]
        public string start_date;
        [ObservableProperty]
        public string expiry_date;
        [ObservableProperty]
        public string published_on;
        [ObservableProperty]
        public string created_on;

    }
}
