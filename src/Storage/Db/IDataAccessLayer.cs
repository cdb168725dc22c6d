using LantaVia.ApiService.NetworkModels;
using LantaVia.Storage.OnlyDbModels;

namespace LantaVia.Storage.Db
{
    /// <summary>
    /// The local database: the signed-in user's profile and the ids of downloaded files.
    /// </summary>
    public interface IDataAccessLayer
    {
        Task<UserInfo?> GetUserInfoAsync();
        Task<bool> DeleteUserInfoAsync();
        Task<bool> SavePersonalInfoAsync(UserInfo userInfo);
        Task<bool> SaveDownloadedFileInfoAsync(DownloadedFileModel downloadedFile);
        Task<bool> DeleteDownloadedFileInfoAsync(string fileId, string userId);
        Task<List<DownloadedFileModel>> DownloadedFilesListAsync();
    }
}
