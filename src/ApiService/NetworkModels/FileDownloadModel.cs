/*
 * Plain holder for a single url string, without change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public class FileDownloadModel
    {
        public string url { get; set; }
    }
}
