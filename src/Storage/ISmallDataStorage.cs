/*
 * Three contracts for state on this device. ISmallDataStorage keeps small values between runs, and
 * ApiClient hands it to TokenHandler for the headers. IPlatformStorage checks for and deletes
 * downloaded course files, each one named by a file id and a course id. IDownloadIndexer builds
 * maps of what has been downloaded and processed.
 */
namespace LantaVia.Storage
{
    /// <summary>
    /// Small values kept on this device between runs: the sign-in token, phone number, ck, device
    /// id and the flags and times the app remembers.
    /// </summary>
    public interface ISmallDataStorage
    {
        void ClearStorage();
        /// <summary>
        /// These getter and setter pairs record whether reading the motherboard serial or the
        /// processor id works here. PlayerLauncher checks them in that order to pick a machine id
        /// and otherwise falls back to a stored UUID.
        /// </summary>
        Task<bool> doesMoterboardIdWork();
        Task<bool> setDoesMoterboardIdWork(bool status);
        Task<bool> doesProcessorIdWork();
        Task<bool> setDoesProcessorIdWork(bool status);
        Task<bool> storeCurrentPlayingVideoId(string videoId);
        Task<string> getCurrentPlayingVideoId();
        Task<bool> storeCurrentOpenStudyMaterialId(string studyMaterialId);
        Task<string> getCurrentOpenStudyMaterialId();
        Task<string> getCk();
        bool storeck(string ck);
        Task<string> GetDeviceId();
        bool StoreDeviceId(string Token);
        Task<string> getPhoneNumber();
        bool storePhoneNumber(string PhoneNumber);
        Task<string> GetToken();
        Task<bool> StoreToken(string Token);
        Task<bool> storeLastLogSent(DateTime dateTime);
        Task<DateTime?> getLastLogSent();
        Task<bool> wasWebviewCleared();
        Task<bool> setWebviewCleared(bool status);
    }

    /// <summary>
    /// The files this device holds: downloaded videos (zipped or in chunks) and study materials.
    /// </summary>
    public interface IPlatformStorage
    {
        List<string> ListDirectoryFiles(string path);
        /// <summary>
        /// The defaults are a course id of "default", the ".zip" extension and zero chunks, so a
        /// check for a zipped video can pass the file id alone.
        /// </summary>
        Task<bool> DoThisVideoFileExist(string FileId = "", string courseId = "default", string extension = ".zip", int totalChunksCount = 0);
        Task<bool> DoThisStudyMaterialFileExist(string FileId, string courseId);
        Task<bool> DeleteThisFile(string fileId, string courseId);
        Task<bool> DeleteExtactedFiles(string fileId, string courseId);
        Task<bool> DeleteStudyMaterial(string fileId, string courseId);
        Task<bool> DoThisVideoPendingFileExist(string FileId, string courseId, string extenstnion, int totalChunksCount = 0);
    }

    public interface IDownloadIndexer
    {
        Dictionary<string, List<string>> IndexDownloadedFiles(string baseDirPath);
        Dictionary<string, Dictionary<string, bool>> IndexProcessedVideos(string baseDirPath);
        bool IsIndexing();
        void StartIndex(string userIdentifier);
    }
}
