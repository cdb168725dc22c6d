/*
 * Holds one text message about a finished download, empty by default.
 */
namespace LantaVia.ApiService;

public class DownloadCompleteMessage
{
    public string message = "";
}
