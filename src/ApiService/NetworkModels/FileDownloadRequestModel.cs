/*
 * Plain request body of four strings naming a file, its object type, course and item type.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public class FileDownloadRequestModel
    {
        public string file_name { get; set; }
        public string object_type { get; set; }
        public string course_id { get; set; }
        public string item_type { get; set; }
    }
}
