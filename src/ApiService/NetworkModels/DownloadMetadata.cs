/*
 * Holds download details; only dataHashPair must be set at creation, others may be null.
 */
namespace LantaVia.ApiService.NetworkModels
{
    public class DownloadMetadata
    {
        public string[]? metadata;
        public string[]? burl;
        public required HashNamePair[] dataHashPair;
        public string? hds;
        public string? rawVideoId;
    }
}
