namespace LantaVia.ApiService.NetworkModels
{
    /// <summary>
    /// A video activity (download, cancel, delete) sent to the activity log.
    /// </summary>
    public class VideoLogModel
    {
        public string Course_id { get; set; }
        public string Course_item_id { get; set; }
        public string Video_id { get; set; }
        public string Activity_datetime { get; set; }
        public string Activity_type { get; set; }
        public string Download_size { get; set; }
    }
}
