/*
 * Collects the newest .txt logs from the app data folder and from two folders under the app's base
 * directory, and packs them with a generated system-info text into a timestamped zip. The zip's
 * path is then either returned to the caller or shown in Explorer. Both flows run the same steps
 * in the same order: check the app data folder, gather up to ten files per folder, delete any zip
 * already at the target path, stream each log into an entry, and then add SystemInfo.txt. A
 * separate Compress path zips one given folder together with key data stored under two names.
 * DeleteZipAfterUpload removes such a zip when its path lies under a given directory. Alerts are
 * always raised on the main thread through Shell.Current.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Management;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace LantaVia.Utils
{
    public class LogFileCompressor
    {
        /// <summary>
        /// Normal shows alerts when no logs are found or zipping fails; Silent skips those alerts,
        /// and on failure it also writes nothing to the console.
        /// </summary>
        public enum CompressLogMode
        {
            Normal,
            Silent
        }
        /// <summary>
        /// Both compress flows stop early with no alert when this folder is missing, even if the
        /// two extra folders exist.
        /// </summary>
        private readonly string _appDataPath = FileSystem.Current.AppDataDirectory;
        /// <summary>
        /// A missing extra folder is tolerated, because GetLatestLogFiles yields nothing for it.
        /// </summary>
        private readonly string _additionalLiveClassesLogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveClasses", "logs");
        private readonly string _additionalVideoPlayerLogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Player", "logs");

        public LogFileCompressor() { }
        /// <summary>
        /// Returns the zip's full path, or an empty string when the app data folder is missing, no
        /// logs exist or zipping fails, so callers test for empty instead of catching exceptions.
        /// </summary>
        public async Task<string> CompressAndSaveLatestLogsAndReturnPath(string userId, CompressLogMode logMode = CompressLogMode.Normal)
        {
            if (!Directory.Exists(_appDataPath))
            {
                Console.WriteLine("Log directory does not exist.");
                return string.Empty;
            }
            // Takes at most ten per folder, so at most 30 files: with 12 logs in app data, 3 in
            // LiveClasses and none in Player, 10 + 3 = 13 files are zipped.
            var latestLogFiles = GetLatestLogFiles(_appDataPath, 10).Concat(GetLatestLogFiles(_additionalLiveClassesLogFolder, 10)).Concat(GetLatestLogFiles(_additionalVideoPlayerLogFolder, 10)).ToList();

            if (latestLogFiles.Count == 0)
            {
                Console.WriteLine("No log files found.");
                if (logMode == CompressLogMode.Normal)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.DisplayAlert("Information", "No Log files found", "OK");
                    });
                }
                return string.Empty;
            }
            // The zip goes to the user's Documents folder, and the name only resolves to seconds,
            // so two calls in the same second produce the same path.
            string destinationDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string zipFileName = $"log_{userId}_{DateTime.Now:yyyy-MM-dd_HH.mm.ss}.zip";
            string tempZipPath = Path.Combine(destinationDir, zipFileName);


            try
            {
                // Deleting first lets a same-second rerun replace the older zip instead of
                // colliding with it in Create mode.
                if (File.Exists(tempZipPath))
                {
                    File.Delete(tempZipPath);
                }

                using (var zip = ZipFile.Open(tempZipPath, ZipArchiveMode.Create))
                {
                    foreach (var filePath in latestLogFiles)
                    {
                        // Entries are named by file name only, so the archive does not record
                        // which folder a log came from.
                        string fileName = Path.GetFileName(filePath);
                        var entry = zip.CreateEntry(fileName);

                        // FileShare.ReadWrite allows reading a log that another writer still holds
                        // open.
                        using (var entryStream = entry.Open())
                        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            await fileStream.CopyToAsync(entryStream);
                        }
                    }

                    // Built after the logs, so its timestamp is the zipping time; it adds one
                    // entry beyond the log files.
                    var systemInfo = GetSystemInfo();
                    var systemInfoEntry = zip.CreateEntry("SystemInfo.txt");

                    // Disposing the writer flushes the text into the entry before the archive
                    // itself is disposed and finalized.
                    using (var entryStream = systemInfoEntry.Open())
                    using (var writer = new StreamWriter(entryStream))
                    {
                        writer.Write(systemInfo);
                    }
                }
                // Reached only after the using block has closed the archive, so the file on disk
                // is complete.
                return tempZipPath;
            }
            catch (Exception ex)
            {
                // In Silent mode the exception is swallowed with no output at all.
                if (logMode == CompressLogMode.Normal)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.DisplayAlert("Warning", ex.Message, "OK");
                    });
                    Console.WriteLine(ex.Message);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Does the same gathering and zipping as the path-returning variant, but always alerts on
        /// empty input or failure and ends by showing the zip in Explorer instead of returning its
        /// path.
        /// </summary>
        public async Task CompressAndSaveLatestLogs(string userId)
        {
            if (!Directory.Exists(_appDataPath))
            {
                Console.WriteLine("Log directory does not exist.");
                return;
            }

            var latestLogFiles = GetLatestLogFiles(_appDataPath, 10).Concat(GetLatestLogFiles(_additionalLiveClassesLogFolder, 10)).Concat(GetLatestLogFiles(_additionalVideoPlayerLogFolder, 10)).ToList();

            if (latestLogFiles.Count == 0)
            {
                Console.WriteLine("No log files found.");
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert("Information", "No Log files found", "OK");
                });
                return;
            }
            string destinationDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string zipFileName = $"log_{userId}_{DateTime.Now:yyyy-MM-dd_HH.mm.ss}.zip";
            string tempZipPath = Path.Combine(destinationDir, zipFileName);


            try
            {
                if (File.Exists(tempZipPath))
                {
                    File.Delete(tempZipPath);
                }

                using (var zip = ZipFile.Open(tempZipPath, ZipArchiveMode.Create))
                {
                    foreach (var filePath in latestLogFiles)
                    {
                        string fileName = Path.GetFileName(filePath);
                        var entry = zip.CreateEntry(fileName);

                        using (var entryStream = entry.Open())
                        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            await fileStream.CopyToAsync(entryStream);
                        }
                    }

                    var systemInfo = GetSystemInfo();
                    var systemInfoEntry = zip.CreateEntry("SystemInfo.txt");

                    using (var entryStream = systemInfoEntry.Open())
                    using (var writer = new StreamWriter(entryStream))
                    {
                        writer.Write(systemInfo);
                    }
                }
                // Runs only when the archive was written and closed without an exception.
                await OpenZipFile(tempZipPath);
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert("Warning", ex.Message, "OK");
                });
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Joins the registry's product name and display version, for example "Windows 11 Pro 23H2"
        /// style text, and falls back to the generic text when either is null or empty.
        /// </summary>
        static string GetWindowsVersion()
        {
            // The registry is Windows-only (it throws elsewhere); off Windows the generic text stands.
            if (!OperatingSystem.IsWindows())
                return "Unknown Windows Version";
            // A missing value yields the "Unknown" default, which passes the emptiness check
            // below; only a missing key (null) reaches the fallback.
            string productName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "Unknown")?.ToString();
            string displayVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion", "Unknown")?.ToString();

            if (!string.IsNullOrEmpty(productName) && !string.IsNullOrEmpty(displayVersion))
            {
                return $"{productName} {displayVersion}";
            }

            return "Unknown Windows Version";
        }
        /// <summary>
        /// Returns only top-level .txt files, newest last-write time first, capped at maxFiles; a
        /// missing folder yields an empty sequence instead of throwing.
        /// </summary>
        private IEnumerable<string> GetLatestLogFiles(string folderPath, int maxFiles)
        {
            if (!Directory.Exists(folderPath))
                return Enumerable.Empty<string>();

            return Directory.GetFiles(folderPath, "*.txt")
                .OrderByDescending(File.GetLastWriteTime)
                .Take(maxFiles);
        }
        /// <summary>
        /// Returns total physical memory in MiB: 17179869184 bytes / 1048576 = 16384. If the query
        /// returns several rows, the last one wins.
        /// </summary>
        static ulong GetTotalRAM()
        {
            ulong totalRAM = 0;
            // WMI is Windows-only (it throws elsewhere); off Windows the result stays 0.
            if (!OperatingSystem.IsWindows())
                return totalRAM;
            using (var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
            {
                foreach (var obj in searcher.Get())
                {
                    totalRAM = Convert.ToUInt64(((ManagementObject)obj)["TotalPhysicalMemory"]) / (1024 * 1024);
                }
            }
            return totalRAM;
        }
        /// <summary>
        /// Produces plain text for SystemInfo.txt with CRLF line breaks; RAM is the MiB figure from
        /// GetTotalRAM, which is 0 off Windows.
        /// </summary>
        private string GetSystemInfo()
        {
            return $"System Info - {DateTime.Now}\r\n" +
                   $"---------------------------------\r\n" +
                   $"OS: {GetWindowsVersion()}\r\n" +
                   $"Machine Name: {Environment.MachineName}\r\n" +
                   $"Processor Count: {Environment.ProcessorCount}\r\n" +
                   $"System Directory: {Environment.SystemDirectory}\r\n" +
                   $"User Name: {Environment.UserName}\r\n" +
                   $"RAM: {GetTotalRAM()}\r\n" +
                   $".NET Version: {Environment.Version}\r\n" +
                   $"---------------------------------";
        }
        private async Task OpenZipFile(string tempZipPath)
        {
            try
            {
                OpenFolderAndHighlightFile(tempZipPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert("Warning", ex.Message, "OK");
                });

            }
        }
        /// <summary>
        /// Starts Explorer with /select so the folder opens with the file highlighted; a null,
        /// empty or nonexistent path only writes to the console.
        /// </summary>
        public async Task OpenFolderAndHighlightFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Console.WriteLine("File not found.");
                return;
            }

            try
            {
                // Opens the folder and selects (highlights) the ZIP file
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer",
                    Arguments = $"/select,\"{filePath}\"",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // A launch failure is shown as an alert rather than rethrown.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert("Warning", ex.Message, "OK");
                });    
            }
        }
    
        /// <summary>
        /// Zips the newest logs of the folder with the key data written under both key file names,
        /// next to the logs. Returns the zip's path, or an empty string when it could not be made.
        /// </summary>
        public async Task<string> Compress(string logsDir, StringContent keyData, string primaryKeyFileName, string secondaryKeyFileName)
        {
            // The zip is created inside logsDir itself, and its .zip name never matches the *.txt
            // filter used below.
            string zipPath = Path.Combine(logsDir, $"log_upload_{DateTime.Now:yyyy-MM-dd_HH.mm.ss}.zip");
            try
            {
                // The key bytes are read before any file work, so a failed read happens before
                // anything is deleted or created.
                var keyBytes = await keyData.ReadAsByteArrayAsync();
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
                // The using declaration closes the archive as the try block exits, so the returned
                // path points to a finished file, and a failure while closing still lands in the
                // catch.
                using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
                foreach (var filePath in GetLatestLogFiles(logsDir, 10))
                {
                    // Each entry stream is disposed at the end of its iteration, before the next
                    // entry is created; in Create mode ZipArchive allows only one open entry at a
                    // time.
                    using var entryStream = zip.CreateEntry(Path.GetFileName(filePath)).Open();
                    using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    await fileStream.CopyToAsync(entryStream);
                }
                // The same key bytes are written under each of the two names.
                foreach (var keyFileName in new[] { primaryKeyFileName, secondaryKeyFileName })
                {
                    using var entryStream = zip.CreateEntry(keyFileName).Open();
                    await entryStream.WriteAsync(keyBytes);
                }
                return zipPath;
            }
            catch (Exception ex)
            {
                // Any failure, including the key read, yields an empty path and only a console
                // message.
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes an uploaded zip, but only one inside the app's own folder.
        /// </summary>
        public Task DeleteZipAfterUpload(string zipPath, string mainAppDir)
        {
            // Both paths are made absolute before the prefix comparison, which resolves relative
            // inputs first. Otherwise the method does nothing, and it completes synchronously.
            if (Path.GetFullPath(zipPath).StartsWith(Path.GetFullPath(mainAppDir)) && File.Exists(zipPath))
                File.Delete(zipPath);
            return Task.CompletedTask;
        }
}
}
