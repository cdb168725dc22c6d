/*
 * Scans a user's storage folders into in-memory indexes keyed by course folder name.
 * IndexDownloadedFiles lists the file names directly inside each course folder.
 * IndexProcessedVideos goes one level deeper and records, for each video folder, whether it holds
 * any file. StartIndex runs these scans against the four PlatformStorage base folders joined with
 * the user identifier, replaces four static dictionaries with the results, and raises a static
 * flag around the work, which IsIndexing reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LantaVia.Storage
{
    public class DownloadIndexer : IDownloadIndexer
    {
        /// <summary>
        /// All index state is static, so every DownloadIndexer instance shares the same flag and
        /// the same four dictionaries.
        /// </summary>
        private static bool indexing = false;
        private static Dictionary<string, List<string>> downloadedPdfIndex = [];
        private static Dictionary<string, List<string>> downloadedProcessedPdfIndex = [];
        private static Dictionary<string, List<string>> downloadedVideoZipIndex = [];
        private static Dictionary<string, Dictionary<string, bool>> extractedVideoZipIndex = [];

        public DownloadIndexer()
        {
        }

        /// <summary>
        /// Returns one entry per immediate subfolder, keyed by its folder name and holding the bare
        /// names of the files directly inside it; deeper folders are not read. For base/c1 holding
        /// a.pdf and b.pdf and an empty base/c2, the result is c1 → [a.pdf, b.pdf] and c2 → [].
        /// </summary>
        public Dictionary<string, List<string>> IndexDownloadedFiles(string baseDirPath)
        {
            var result = new ConcurrentDictionary<string, List<string>>();
            // A user with nothing downloaded yet has no folder, and no courses to index.
            if (!Directory.Exists(baseDirPath))
                return [];

            // Folders are scanned in parallel, so results go into a concurrent dictionary and each
            // worker builds its own list.
            Parallel.ForEach(Directory.EnumerateDirectories(baseDirPath), courseFolder =>
            {
                string courseId = Path.GetFileName(courseFolder);
                var fileList = new List<string>();
                try
                {
                    foreach (var filePath in Directory.EnumerateFiles(courseFolder)
                                                      .Select(Path.GetFileName)
                                                      .ToList())
                    {
                        if (filePath != null)
                            fileList.Add(filePath);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error accessing folder '{courseFolder}': {ex.Message}");
                    // A folder that cannot be read still appears in the result, with an empty
                    // list.
                    fileList = [];
                }
                result[courseId] = fileList;
            });

            return new Dictionary<string, List<string>>(result);
        }


        public Dictionary<string, Dictionary<string, bool>> IndexProcessedVideos(string baseDirPath)
        {
            var result = new ConcurrentDictionary<string, Dictionary<string, bool>>();
            if (!Directory.Exists(baseDirPath))
                return [];

            Parallel.ForEach(Directory.EnumerateDirectories(baseDirPath), courseFolder =>
            {
                string courseId = Path.GetFileName(courseFolder);
                var videoFolders = new ConcurrentDictionary<string, bool>();

                // Unlike IndexDownloadedFiles, this has no catch, so a failure to read any folder
                // ends the whole scan with an AggregateException from Parallel.ForEach.
                Parallel.ForEach(Directory.EnumerateDirectories(courseFolder), videoFolder =>
                {
                    string videoId = Path.GetFileName(videoFolder);
                    bool hasFiles = Directory.EnumerateFiles(videoFolder).Any();
                    videoFolders[videoId] = hasFiles;
                });

                result[courseId] = new Dictionary<string, bool>(videoFolders);
            });

            return new Dictionary<string, Dictionary<string, bool>>(result);
        }

        public bool IsIndexing()
        {
            return indexing;
        }

        /// <summary>
        /// The indexing flag stays true if any scan throws, because nothing resets it on failure. A
        /// missing base folder gives an empty index.
        /// </summary>
        public void StartIndex(string userIdentifier)
        {
            indexing = true;
            downloadedPdfIndex = IndexDownloadedFiles(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PATH, userIdentifier));
            downloadedVideoZipIndex = IndexDownloadedFiles(Path.Combine(PlatformStorage.BASE_PATH, userIdentifier));
            downloadedProcessedPdfIndex = IndexDownloadedFiles(Path.Combine(PlatformStorage.BASE_STUDY_MATERIAL_PROCESSED_PATH, userIdentifier));
            extractedVideoZipIndex = IndexProcessedVideos(Path.Combine(PlatformStorage.BASE_EXTRACTED_PATH, userIdentifier));
            indexing = false;
        }

    }

}
