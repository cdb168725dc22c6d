using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    /// <summary>
    /// The content of a course item: a video, a study material with its files, a live class or a
    /// test, depending on the item's type.
    /// </summary>
    public partial class Data : ObservableObject, IHasDateRange
    {
        [ObservableProperty]
        public string id;
        [ObservableProperty]
        public string title;
        [ObservableProperty]
        public double size;
        [ObservableProperty]
        public int download_thread_count;
        [ObservableProperty]
        public int total_chunks_count;
        [ObservableProperty]
        public List<DownloadableFile> files;
        [ObservableProperty]
        public WmData? wm_Data;
        [ObservableProperty]
        public string slug;
        [ObservableProperty]
        public bool? is_live_class_expired;
        [ObservableProperty]
        public DateTime? start_date_time;
        [ObservableProperty]
        public DateTime? expiry_date_time;
    }

    public partial class DownloadableFile : ObservableObject
    {
        [ObservableProperty]
        public string id;
        [ObservableProperty]
        public string filename;
        [ObservableProperty]
        public string? file_url;
        [ObservableProperty]
        public List<string> alternate_file_url_list = new();
        /// <summary>
        /// Set on this device from the files on disk; the server does not send it.
        /// </summary>
        [ObservableProperty]
        public bool isDownloaded;
    }

    /// <summary>
    /// Which watermarks a study material gets when it is opened.
    /// </summary>
    public class WmData
    {
        public SmFooterWm? Sm_footer_wm { get; set; }
        public SmCenterWm? Sm_center_wm { get; set; }
        public SmInvisibleWm? Sm_invisible_wm { get; set; }
        public SmTextToImage? Sm_text_to_image { get; set; }
        public SmBrWm? Sm_br_wm { get; set; }
        public SmQrWm? Sm_qr_wm { get; set; }
    }

    public class SmFooterWm
    {
        public bool Enabled { get; set; }
        public double Opacity { get; set; }
    }

    public class SmCenterWm
    {
        public bool Enabled { get; set; }
        public double Opacity { get; set; }
    }

    public class SmInvisibleWm
    {
        public bool Enabled { get; set; }
    }

    public class SmTextToImage
    {
        public bool Enabled { get; set; }
    }

    public class SmBrWm
    {
        public bool Enabled { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
    }

    public class SmQrWm
    {
        public bool Enabled { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
    }

    /// <summary>
    /// An item with an optional start and end, shown by LiveClassDateTimeConverter.
    /// </summary>
    public interface IHasDateRange
    {
        DateTime? Start_date_time { get; }
        DateTime? Expiry_date_time { get; }
    }
}
