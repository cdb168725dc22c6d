/*
 * Answers whether a user's downloaded videos and study-material PDFs are on disk, and deletes
 * them. Each check and delete first asks the database from the injected factory for the current
 * user info. It uses that user's mobile number, or "default", as the per-user folder, giving paths
 * of the form base/user/course/file. Videos live either as a zip under BASE_PATH or as a folder of
 * chunk files under BASE_EXTRACTED_PATH. PDFs live as a raw or a processed copy under the two
 * study-material paths.
 */
using LantaVia.ApiService.NetworkModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LantaVia.Factory;

namespace LantaVia.Storage
{
    public class PlatformStorage : IPlatformStorage
    {
        /// <summary>
        /// These are recomputed on each read from the app data directory. The two study-material
        /// folders sit inside BASE_PATH, while the extracted folder sits beside it, not inside.
        /// </summary>
        public static string BASE_PATH => Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix");
        public static string BASE_STUDY_MATERIAL_PATH => Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix", "StudyMaterial");
        public static string BASE_STUDY_MATERIAL_PROCESSED_PATH => Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix", "StudyMaterialProcessed");
        public static string BASE_EXTRACTED_PATH => Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRixExtracted");


        private DatabaseFactory dlp;
        private readonly Microsoft.Extensions.Logging.ILogger<PlatformStorage> logger;

        public PlatformStorage(DatabaseFactory db,Microsoft.Extensions.Logging.ILogger<PlatformStorage> logger)
        {
            this.dlp = db;
            this.logger = logger;
        }

        /// <summary>
        /// Returns the paths Directory.GetFiles gives for this folder only, not its subfolders; any
        /// error, including a missing folder, yields an empty list.
        /// </summary>
        public List<string> ListDirectoryFiles(string path)
        {
            try
            {
                return [.. Directory.GetFiles(path)];
            }
            catch
            {
                return [];
            }
        }

        /// <summary>
        /// True in any of three cases: the zip file exists, a folder named FileId plus the
        /// extension exists under the extracted path, or a folder named FileId holds exactly
        /// totalChunksCount files. With totalChunksCount 5, a chunk folder of 5 files counts as
        /// present and one of 3 does not. With the default of 0, an existing empty chunk folder
        /// also counts.
        /// </summary>
        public async Task<bool> DoThisVideoFileExist(string FileId = "", string courseId = "default", string extension = ".zip", int totalChunksCount = 0)
        {
            var database = await dlp.GetDatabaseInstance();
            var userInfo = await database.GetUserInfoAsync();
            // A missing user or mobile number falls back to the shared "default" folder, so files
            // stored under it are found only while no user is known.
            string phoneNumber = userInfo?.personal_info?.mobile ?? "default";          
            if (File.Exists(Path.Combine(BASE_PATH, phoneNumber, courseId, FileId + extension))

                || Directory.Exists(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, FileId + extension))
                || (Directory.Exists(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, FileId ?? "")) &&
                    Directory.GetFiles(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, FileId ?? "")).Count() == totalChunksCount))
               
            {
                return true;
            }
            return false;
        }

        public async Task<bool> DoThisStudyMaterialFileExist(string FileId, string courseId)
        {
            var database = await dlp.GetDatabaseInstance();
            var userInfo = await database.GetUserInfoAsync();
            string phoneNumber = userInfo?.personal_info?.mobile ?? "default";            
            // Either the raw or the processed PDF is enough.
            if (File.Exists(Path.Combine(BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, FileId + ".pdf")) || File.Exists(Path.Combine(BASE_STUDY_MATERIAL_PROCESSED_PATH, phoneNumber, courseId, FileId + ".pdf")))
            {
                return true;
            }
            return false;


        }

        /// <summary>
        /// Removes the downloaded zip, or, where there is no zip, the chunk folder the chunked
        /// download writes. False means neither was there or it could not be deleted.
        /// </summary>
        public async Task<bool> DeleteThisFile(string fileId, string courseId)
        {
            var database = await dlp.GetDatabaseInstance();
            var userInfo = await database.GetUserInfoAsync();
            string phoneNumber = userInfo?.personal_info?.mobile ?? "default";
         
            try
            {
                // The chunk folder is removed only when no zip is present; when both exist, this
                // call deletes just the zip.
                if (!File.Exists(Path.Combine(BASE_PATH, phoneNumber, courseId, fileId + ".zip")) && Directory.Exists(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId)))
                {
                    Directory.Delete(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId), true);
                    return true;
                }
                if (File.Exists(Path.Combine(BASE_PATH, phoneNumber, courseId, fileId + ".zip")))
                {
                    try
                    {
                        File.Delete(Path.Combine(BASE_PATH, phoneNumber, courseId, fileId + ".zip"));
                        return true;
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex,"exception whilie deleting video file");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error here, outside the inner catch, falls through to the false below.
                Console.WriteLine(ex.Message);
                logger.LogWarning(ex, "exception whilie deleting video file as whole");
            }
            return false;
        }

        public async Task<bool> DeleteExtactedFiles(string fileId, string courseId)
        {
            var database = await dlp.GetDatabaseInstance();
            var userInfo = await database.GetUserInfoAsync();
            string phoneNumber = userInfo?.personal_info?.mobile ?? "default";
           
            // Both the FileId plus .zip folder and the plain FileId folder are removed if present.
            // True needs at least one of them to exist and every delete to succeed. An error after
            // the first delete returns false with that folder already gone.
            if (Directory.Exists(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId + ".zip"))
                || Directory.Exists(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId ?? ""))
            )
            {
                try
                {
                    if (Directory.Exists(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId + ".zip")))
                    {
                        Directory.Delete(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId + ".zip"), true);
                    }

                    if (Directory.Exists(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId ?? "")))
                    {
                        Directory.Delete(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, fileId ?? ""), true);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "error while deleting extracted file");
                    return false;
                }
            }
            return false;
        }


        public async Task<bool> DeleteStudyMaterial(string fileId, string courseId)
        {
            var database = await dlp.GetDatabaseInstance();
            var userInfo = await database.GetUserInfoAsync();
            string phoneNumber = userInfo?.personal_info?.mobile ?? "default";
           
            try
            {
                // Either copy existing is enough to proceed, and both are then removed. True means
                // at least one existed and all attempted deletes succeeded.
                if (File.Exists(Path.Combine(BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, fileId + ".pdf")) || File.Exists(Path.Combine(BASE_STUDY_MATERIAL_PROCESSED_PATH, phoneNumber, courseId, fileId + ".pdf")))
                {
                    try
                    {
                        if (File.Exists(Path.Combine(BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, fileId + ".pdf")))
                        {
                            File.Delete(Path.Combine(BASE_STUDY_MATERIAL_PATH, phoneNumber, courseId, fileId + ".pdf"));
                        }
                        if (File.Exists(Path.Combine(BASE_STUDY_MATERIAL_PROCESSED_PATH, phoneNumber, courseId, fileId + ".pdf")))
                        {
                            File.Delete(Path.Combine(BASE_STUDY_MATERIAL_PROCESSED_PATH, phoneNumber, courseId, fileId + ".pdf"));
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "error while study material");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                logger.LogWarning(ex, "error while study material");
            }
            return false;
        }
        /// <summary>
        /// Pending means a chunk folder holds at least one file but fewer than totalChunksCount.
        /// With totalChunksCount 5, 0 files gives false and 3 gives true. 5 gives false, the
        /// complete case that DoThisVideoFileExist counts.
        /// </summary>
        public async Task<bool> DoThisVideoPendingFileExist(string FileId, string courseId, string extenstnion, int totalChunksCount = 0)
        {
            var database = await dlp.GetDatabaseInstance();
            var userInfo = await database.GetUserInfoAsync();
            string phoneNumber = userInfo?.personal_info?.mobile ?? "default";

            if (Directory.Exists(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, FileId ?? "")))
            {
                int fileCount = Directory.GetFiles(Path.Combine(BASE_EXTRACTED_PATH, phoneNumber, courseId, FileId ?? "")).Length;
                if (fileCount > 0 && fileCount < totalChunksCount)
                {
                    return true;
                }
                return false;
            }
            return false;

        }
    }

}
