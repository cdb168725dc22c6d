/*
 * Downloads one file into memory from a list of candidate URLs and saves the finished bytes as a
 * .pdf under the app data directory. QueueDownload must run first: it sets the item id and URLs,
 * resets the counters and replaces the buffer, and it also clears the course id, so DownloadFile
 * has to follow it. DownloadFile and ResumeCurrentDownload start StartDownloadAsync on a
 * background task, and that method tries each URL through DownloadFileAsync. The background read
 * loop and the pause and cancel callers share the buffer, the byte counters, the pause flag and
 * the cancellation source. Progress, completion and failure are reported through three events.
 */
using FFImageLoading;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using LantaVia.ApiService;
using LantaVia.Factory;
using LantaVia.Utils;

using System.IO;
using System.Net.Http;
using System.Threading;

namespace LantaVia.DownloadingSystem
{
    public class SingleFileDownloader:ISingleFileDownloader
    {
        /// <summary>
        /// Receives error reports from StartDownloadAsync, alongside the local logger.
        /// </summary>
        ServerLogger ecn;
        public required DatabaseFactory db;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Set by PauseCurrentDownload on the caller's thread and read by the read loop on the
        /// background thread.
        /// </summary>
        private volatile bool _isPaused;
        /// <summary>
        /// Counts the bytes held in _buffer and is the start offset of the Range request on resume.
        /// </summary>
        private long _downloadedBytes = 0;
        /// <summary>
        /// -1 means the size is unknown; it is set once from the first successful response's
        /// headers.
        /// </summary>
        private long _totalFileSize = -1;
        /// <summary>
        /// StartDownloadAsync replaces this on each run; pause and cancel both cancel the current
        /// one.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Holds the whole file until it is written to disk, and is null after a successful save.
        /// </summary>
        private volatile MemoryStream _buffer;
        private volatile string courseId = string.Empty;
        private volatile string DownloadingItemId = string.Empty;
        /// <summary>
        /// Once true, StartDownloadAsync skips every remaining URL.
        /// </summary>
        private volatile bool isDownloaded;
        public required ILogger<SingleFileDownloader> logger;
        private string[] urls = [];

        public SingleFileDownloader(DatabaseFactory db, ILogger<SingleFileDownloader> logger, ServerLogger _serverLogger)
        {
            ecn = _serverLogger;
            // Empty handlers let the events be raised without null checks.
            DownloadProgressChanged += (a, b) => { };
            DownloadCompletedChanged +=(a,b) => { };
            DownloadFailed+=(a,b) => { };
            this.db = db;
            this.logger = logger;
            _httpClient = new HttpClient();
        }
        public event ApiService.IFileDownloader.DownlaodProgressChangedEventHandler DownloadProgressChanged;

        public event ApiService.IFileDownloader.DownlaodProgressCompleteEventHandler DownloadCompletedChanged;

        public event ApiService.IFileDownloader.DownlaodFailedEventHandler DownloadFailed;

        public void Dispose()
        {
            _buffer?.Dispose();
        }

        /// <summary>
        /// The returned task is discarded, so exceptions from StartDownloadAsync never reach this
        /// caller; the course id set here becomes the folder name when the file is saved.
        /// </summary>
        public void DownloadFile(string FileUrl, string courseId, string extenstion)
        {
            this.courseId = courseId;
            Console.WriteLine("Resuming download...");
            Task.Run(() => StartDownloadAsync());
        }

        public string GetCurrentDownloadingFileId()
        {
            return DownloadingItemId;
        }

        public Downloader.DownloadStatus GetCurrentDownloadStatus()
        {
            // Always throws.
            throw new NotSupportedException();
        }

        public void PauseCurrentDownload()
        {
            if (_cts != null && !_isPaused)
            {
                // The flag is set before cancelling so that StartDownloadAsync treats the
                // resulting OperationCanceledException as a pause and returns quietly; the
                // buffered bytes stay for a resume.
                _isPaused = true;
                _cts.Cancel();
            }
        }

        public Task<bool> QueueChunkedDownload(string courseId, string courseItemId, string downloadingItemId, int maxParallelDownloads)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Resets all per-download state; any earlier buffer is disposed and replaced with an empty
        /// one.
        /// </summary>
        public void QueueDownload(string downloadingItemId, string[] fileUrls)
        {
            isDownloaded = false;
            DownloadingItemId = downloadingItemId;
            _downloadedBytes = 0;
            _totalFileSize = -1;
            courseId = string.Empty;
            _isPaused = false;
            urls = fileUrls;
            try
            {
                if (_buffer == null)
                    _buffer = new();
                else
                {
                    _buffer.Dispose();
                    _buffer = null!;
                    _buffer = new();
                    _totalFileSize = -1;
                    _downloadedBytes = 0;

                }
            }
            catch (Exception ex) {

                Console.WriteLine(ex.Message);
            }
        }

        public void ResumeCurrentDownload()
        {
            // Does nothing unless paused; the new run resumes with a Range request from the bytes
            // already buffered, starting again at the first URL.
            if (_isPaused)
            {
                Console.WriteLine("Resuming download...");
                _isPaused = false;
                Task.Run(() => StartDownloadAsync());
            }
            
        }

        public async Task StartDownloadAsync()
        {
            // A cancelled token source cannot be reused, so each run gets a new one.
            _cts = new CancellationTokenSource();
            // URLs are tried in order, the loop returns after the first one that finishes, and any
            // non-cancellation error is logged before the next URL is tried.
            foreach (var url in urls)
            {
                try
                {
                    if (!isDownloaded)
                    {
                        // Attempt the download from this URL
                        await DownloadFileAsync(url, _cts.Token);
                        Console.WriteLine("Download completed successfully.");
                        return;
                    }
                }
                catch (OperationCanceledException)
                {
                    // A pause returns quietly; a cancel is rethrown out of the background task.
                    if (_isPaused)
                    {
                        Console.WriteLine("Download paused.");
                        return;
                    }
                    else
                    {
                        Console.WriteLine("Download cancelled.");
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error with {url}: {ex.Message}");
                    await ecn.LogError($"Error downloading from {url}", ex.Message);
                    logger.LogError(ex, $"Error downloading from {url}");
                }
            }

            Console.WriteLine("All URLs failed.");
            // Reached when no URL finished, which includes every URL throwing a non-cancellation
            // error.
            DownloadFailed(this, new DownloadFailedEventArgs());
        }

        private async Task DownloadFileAsync(string url, CancellationToken cancellationToken)
        {
            HttpResponseMessage response;
            // If the counter is zero but the buffer already holds data, the buffer length becomes
            // the resume offset.
            if (_downloadedBytes == 0)
                _downloadedBytes = _buffer == null || _buffer.Length == 0 ? 0 : _buffer.Length;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (_downloadedBytes > 0)
            {
                // The open-ended range becomes "bytes=N-"; for example, 500000 held bytes request
                // everything from byte 500000 onward.
                request.Headers.Range = new RangeHeaderValue(_downloadedBytes, null); // Resume from where it left off
                Console.WriteLine($"Resuming from byte {_downloadedBytes}...");
            }

            // ResponseHeadersRead streams the body rather than buffering it, so a pause or cancel
            // can stop it partway through.
            response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            try
            {
                // A non-success status throws, and StartDownloadAsync then moves on to the next
                // URL.
                response.EnsureSuccessStatusCode();

                // A server that ignores the Range sends the whole file again, so the buffered
                // bytes are dropped and the file is read from its start.
                if (_downloadedBytes > 0 && response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                {
                    _buffer?.SetLength(0);
                    _downloadedBytes = 0;
                }

                if (_totalFileSize == -1)
                {
                    // The Content-Range total is preferred because a 206 response carries the full
                    // length there. Otherwise Content-Length is added to the bytes already held,
                    // so 500000 held plus 1500000 sent gives 2000000.
                    if (response.Content.Headers.ContentRange?.Length != null)
                    {
                        _totalFileSize = response.Content.Headers.ContentRange.Length.Value;
                        Console.WriteLine($"Total file size from Content-Range: {_totalFileSize} bytes");
                    }
                    else if (response.Content.Headers.ContentLength != null)
                    {
                        _totalFileSize = response.Content.Headers.ContentLength.Value + _downloadedBytes;
                        Console.WriteLine($"Total file size from Content-Length: {_totalFileSize} bytes");
                    }
                    else
                    {
                        throw new InvalidOperationException("Unable to determine the total file size from the response headers.");
                    }
                }

                using Stream responseStream = await response.Content.ReadAsStreamAsync(cancellationToken);
                // Reads 8 KB at a time.
                byte[] buffer = new byte[1024 * 8];
                int bytesRead;

                while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    // Add a delay to simulate slower speed
                    Thread.Sleep(1);

                    // The chunk just read is dropped without being counted, so _downloadedBytes
                    // still matches the buffer and the next resume starts at the right byte.
                    if (_isPaused)
                    {
                        Console.WriteLine("Pausing download...");
                        return;
                    }

                    // After a save the buffer is null, so any further chunks are read and
                    // discarded.
                    if (_buffer == null)
                    {
                        continue;
                    }

                    await _buffer.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                    _downloadedBytes += bytesRead;

                    // Progress is reported only when the total size is known.
                    if (_totalFileSize > 0)
                    {
                        // For example, 1000000 of 4000000 bytes gives 25.
                        double progressPercent = (double)_downloadedBytes / _totalFileSize * 100;
                        // 100 % is reported below, once the file is written.
                        if (progressPercent < 100)
                            DownloadProgressChanged(this, new DownloadProgressChangedEventsArgs(progressPercent, _downloadedBytes));
                        // The file is saved only when the byte count equals the total exactly.
                        if (progressPercent == 100)
                        {
                            try { 
                            // Uses the user's mobile number as a per-user folder, or "default"
                            // when none is found.
                            var mobile = (await (await db.GetDatabaseInstance(null!, null)).GetUserInfoAsync())?.personal_info?.mobile ?? "default";
                            var folderPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "LorveRix", "StudyMaterial",mobile,courseId);

                            if (!Directory.Exists(folderPath))
                            {
                                Directory.CreateDirectory(folderPath);
                            }

                            // The file is named after the item id.
                            string FilePath = Path.Combine(folderPath, DownloadingItemId + ".pdf");

                                if (_buffer != null)
                                {
                                    // The whole buffer is written in one call. The buffer is then
                                    // released and isDownloaded is set before 100 % progress and
                                    // completion are raised.
                                    File.WriteAllBytes(FilePath, _buffer.ToArray());

                                    _buffer.Dispose();
                                    _buffer = null!;
                                    isDownloaded = true;
                                    DownloadProgressChanged(this, new DownloadProgressChangedEventsArgs(progressPercent, _downloadedBytes));
                                    DownloadCompletedChanged(this, new DownloadCompletedChangedEventsArgs());
                                }
                            }
                            catch (Exception ex)
                            {
                                // The save error is reported but not rethrown, so the read loop
                                // keeps running.
                                logger.LogError(ex, "Error saving the downloaded file");
                                DownloadFailed(this, new DownloadFailedEventArgs());
                            }
                            finally
                            {
                                // Runs whether or not the save succeeded, so afterwards
                                // GetCurrentDownloadingFileId returns empty.
                                DownloadingItemId = string.Empty;
                                _buffer?.TryDispose();
                            }
                        }
                    }
                }

                Console.WriteLine("Finished downloading from this URL.");
            }
            finally
            {

               // Runs on every exit, including a pause return and a thrown error.
               response.Dispose();
            }
        }

        public void Cancel()
        {
            if (_cts != null)
            {
                DownloadingItemId = string.Empty;
                // The pause flag is cleared before cancelling so StartDownloadAsync rethrows
                // instead of treating the cancel as a pause; the buffered bytes stay until the
                // next QueueDownload.
                _isPaused = false;
                isDownloaded = false;
                _cts.Cancel();
            }
        }
    }

}
