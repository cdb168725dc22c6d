/*
 * Downloads one item as many chunk files in parallel, fetching each chunk from a list of mirror
 * URLs and checking its SHA-256 before writing it. QueueChunkedDownload must run first: it resets
 * all shared state, gets the chunk list from the metadata decryptor and fills the queue.
 * StartDownloads then runs worker loops that drain that queue. The workers share the queue, the
 * set of failed mirror indices, the counters and the cancellation source, and they report progress
 * by counting files in the destination folder. Pause works through a flag the workers check
 * between chunks, while cancel uses the token, which also aborts requests in flight.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Downloader;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.DownloadingSytem;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.DownloadingSystem
{
    public partial class ChunksDownloader : ObservableObject, IFileDownloader,IMultiFileDownloader
    {
        /// <summary>
        /// Shared by all workers. Its 15-second timeout ends a stalled mirror attempt as an
        /// ordinary failure, not as a cancellation.
        /// </summary>
        private readonly HttpClient _httpClient;
        public required DatabaseFactory _db;
        public required ILogger<ChunksDownloader> _logger;
        public required ChunkBasedMetadataDecryptor _chunkDecryptor;
        private int _completedDownloads;
        private int _failedDownloads;
        /// <summary>
        /// _totalDownloads counts queued requests. _totalChunksCount is the progress denominator
        /// and is set only once the whole list is queued.
        /// </summary>
        private int _totalDownloads;
        private int _totalChunksCount;
        private bool _isPaused;
        private readonly ConcurrentQueue<DownloadRequest> _downloadQueue = new();
        private CancellationTokenSource _cancellationTokenSource = new();
        /// <summary>
        /// Failure budget shared by all workers. Each chunk that fails on all its mirrors takes one
        /// unit, each later success gives one back up to 3, and the workers stop looping when it
        /// reaches 0.
        /// </summary>
        private int _consecutiveFailingLimit = 3;
        /// <summary>
        /// Names of chunks that used up all their retries, reported together once StartDownloads
        /// ends.
        /// </summary>
        private List<string> permanentlyFailed = [];
        private long totalDownloadedBytes = 0;
        private readonly ServerLogger _serverLogger;
        public required IUserInfoContainer _userInfoContainer;

        /// <summary>
        /// The events start with an empty delegate, so raising them works even with no listener
        /// attached.
        /// </summary>
        public event IFileDownloader.DownlaodProgressChangedEventHandler DownloadProgressChanged = delegate { };
        public event IFileDownloader.DownlaodProgressCompleteEventHandler DownloadCompletedChanged = delegate { };
        public event IFileDownloader.DownlaodFailedEventHandler DownloadFailed = delegate { };

        /// <summary>
        /// The toolkit generates the observable DownloadingItemId property from this field, and the
        /// rest of the class sets that property.
        /// </summary>
        [ObservableProperty]
        public string downloadingItemId = "";

        /// <summary>
        /// One chunk to fetch. Url holds the same chunk path on every mirror, DataPair carries its
        /// expected hash, and RetryCount counts the full passes over the mirrors that all failed.
        /// </summary>
        private class DownloadRequest(string[] url, string destinationPath, string destinationFolder, string fileName, string hds, HashNamePair dataPair)
        {
            public string[] Url { get; } = url;
            public string DestinationPath { get; } = destinationPath;
            public string DestinationFolder { get; } = destinationFolder;
            public string FileName { get; } = fileName;
            public string Hds { get; } = hds;
            public int RetryCount { get; set; } = 0;
            public HashNamePair DataPair { get; set; } = dataPair;

        }
        public ChunksDownloader(ISmallDataStorage storage, DatabaseFactory db, ILogger<ChunksDownloader> logger, ChunkBasedMetadataDecryptor chunkDecryptor, ServerLogger serverLogger, IUserInfoContainer userInfoContainer)
        {
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(15)
            };
            _chunkDecryptor = chunkDecryptor;
            _db = db;
            _logger = logger;
            _serverLogger = serverLogger;
            _userInfoContainer = userInfoContainer;
        }

        /// <summary>
        /// Hashes the bytes, builds lowercase hex text and compares it with serverHash ignoring
        /// case, so a hash in either case matches.
        /// </summary>
        public static bool VerifySha256Hash(byte[] data, string serverHash)
        {
            byte[] computedHash = SHA256.HashData(data);
            StringBuilder sb = new();
            foreach (byte b in computedHash)
                sb.Append(b.ToString("x2"));
            return string.Equals(sb.ToString(), serverHash, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Runs maxParallelThreads (2) workers over the shared queue, each allowing 2 retries per
        /// chunk, and waits for all of them. The queue must already be filled by
        /// QueueChunkedDownload.
        /// </summary>
        public async Task StartDownloads()
        {
            _logger.LogInformation($"Starting {_totalDownloads} downloads sequentially.");

            var tasks = new List<Task>();
            for (int i = 0; i < maxParallelThreads; i++)
            {
                tasks.Add(Task.Run(() => ProcessDownloads(2)));
            }

            await Task.WhenAll(tasks);

            _logger.LogInformation("All downloads attempted.");

            // Workers that used up the failure budget may already have raised DownloadFailed on
            // their own before this point.
            if (permanentlyFailed.Count > 0)
            {
                _logger.LogError("Permanently failed downloads: " + string.Join(", ", permanentlyFailed));
                await _serverLogger.LogError("Permanently failed downloads: " + string.Join(", ", permanentlyFailed));
                DownloadFailed?.Invoke(this, new DownloadFailedEventArgs());
            }
        }

        /// <summary>
        /// Worker loop that takes one request at a time until the queue is empty, the token is
        /// cancelled or the failure budget reaches 0. A continue inside the do-while goes to the
        /// budget check first.
        /// </summary>
        private async Task ProcessDownloads(int maxRetries)
        {
            do
            {
                // A retry that is re-enqueued after this worker returns is picked up only by a
                // worker that is still running.
                if (!_downloadQueue.TryDequeue(out var request))
                    return;

                if (_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    _logger.LogWarning("Download process cancelled.");
                    return;
                }

                // The request is already dequeued, so a pause holds it here. A cancel during the
                // pause ends the worker and drops the request.
                try
                {
                    while (_isPaused)
                    {
                        await Task.Delay(500, _cancellationTokenSource.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    _logger.LogWarning("Download process cancelled during pause.");
                    return;
                }

                // A chunk file on disk was written only after its hash matched, so it is skipped,
                // and a new run resumes where the last one stopped.
                if (request == null || System.IO.File.Exists(request.DestinationPath))
                    continue;


                // Tries the mirrors in order. The first success breaks out, and after the last
                // mirror fails the chunk is either retried or given up.
                for (int i = 0; i < request.Url.Length; i++)
                {
                    var activeIndex = -1;
                    try
                    {
                        // Mirrors that failed once are skipped for the rest of this run by every
                        // worker, because failedUrls is shared; the last mirror is always tried, so
                        // each pass ends in the retry bookkeeping below.
                        lock (failedUrls)
                            activeIndex = (workingUrlIndex != -1) ? workingUrlIndex : (!failedUrls.Contains(i) || i == request.Url.Length - 1 ? i : -1);
                        if (activeIndex == -1)
                            continue;

                        await DownloadFileAsync(request.Url[activeIndex], request.DestinationPath, request.Hds, request);

                        // A success also gives one unit back to the failure budget when the budget
                        // is below 3.
                        Interlocked.Increment(ref _completedDownloads);
                        if (_consecutiveFailingLimit < 3)
                        {
                            Interlocked.Increment(ref _consecutiveFailingLimit);
                            _logger.LogError($"Consecutive index failure {i} {request.FileName.Split("/").Last()}");
                            await _serverLogger.LogNormalMessage($"Consecutive index failure {i} {request.FileName}");
                        }
                        _logger.LogInformation($"Downloaded {request.FileName.Split("/").Last()} successfully: {activeIndex}");
                        break;
                    }
                    catch (OperationCanceledException ex) when (_cancellationTokenSource.IsCancellationRequested)
                    {
                        // A cancelled attempt is counted as failed but does not mark the mirror as
                        // bad, and the loop moves on to the next mirror. A client timeout is no
                        // cancellation: it fails the mirror below.
                        Interlocked.Increment(ref _failedDownloads);
                        _logger.LogError("Download cancelled " + ex.Message);
                        await _serverLogger.LogNormalMessage("Download cancelled " + ex.Message);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Marks this mirror index bad for every worker, so later chunks skip it.
                        lock (failedUrls)
                            failedUrls.Add(activeIndex);
                        _logger.LogError(ex, $"Download failed for {request.FileName.Split("/").Last()} : {i}: {ex.Message}");
                        await _serverLogger.LogError($"Download failed for {i}: {ex.Message} {request.FileName}", ex.ToString());
                        workingUrlIndex = -1;
                        if (i == request.Url.Length - 1)
                        {
                            // Every mirror failed for this chunk: they are all tried again on its retry.
                            lock (failedUrls)
                                failedUrls.Clear();
                            Interlocked.Decrement(ref _consecutiveFailingLimit);
                            request.RetryCount++;
                            _logger.LogError($"Download failed ({request.FileName.Split("/").Last()}), retry {request.RetryCount}: {ex.Message}");
                            await _serverLogger.LogError($"Download failed ({request.FileName}), retry {request.RetryCount}: {ex.Message}", ex.ToString());
                            // With maxRetries 2, RetryCount reaches 1 and 2 with a re-enqueue each
                            // time, then 3. A chunk therefore gets three passes over its mirrors
                            // before it is marked failed.
                            if (request.RetryCount <= maxRetries)
                            {
                                _downloadQueue.Enqueue(request);
                                _logger.LogError($"Re-enqueued {request.FileName} for retry #{request.RetryCount}");
                                await _serverLogger.LogNormalMessage($"Re-enqueued {request.FileName} for retry #{request.RetryCount}");
                            }
                            else
                            {
                                Interlocked.Increment(ref _failedDownloads);
                                _logger.LogError("Max retries exceeded for " + request.FileName.Split("/").Last() + ". Marking as failed.");
                                await _serverLogger.LogNormalMessage("Max retries exceeded for " + request.FileName + ".");
                                lock (permanentlyFailed)
                                    permanentlyFailed.Add(request.FileName);
                            }
                            break;
                        }
                    }
                    finally
                    {
                        // Runs after every mirror step, including skipped mirrors, because the
                        // continue that skips them sits inside the try.
                        ReportProgress(request.DestinationFolder,_totalDownloads);
                    }
                }
            } while (_consecutiveFailingLimit > 0);
            // Reached only when the failure budget is used up, and then this worker raises
            // DownloadFailed.
            DownloadFailed?.Invoke(this, new DownloadFailedEventArgs());
        }

        /// <summary>
        /// Reads the whole response into memory so the hash is checked before anything touches the
        /// destination file. A non-success status throws and fails the mirror.
        /// </summary>
        private async Task DownloadFileAsync(string fileUrl, string path, string hds, DownloadRequest downloadRequest)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, fileUrl);
            // The hds value from the metadata is sent as a request header on every chunk request.
            request.Headers.Add("hds", hds);

            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cancellationTokenSource.Token);
            response.EnsureSuccessStatusCode();

            using var contentStream = await response.Content.ReadAsStreamAsync(_cancellationTokenSource.Token);
            using var memoryStream = new MemoryStream();

            await contentStream.CopyToAsync(memoryStream, 81920, _cancellationTokenSource.Token);

            await Task.Run(async () =>
            {
                try
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    var isValid = await HashHelper.ValidateSha256Async(memoryStream, downloadRequest.DataPair.hash, _cancellationTokenSource.Token);
                    if (!isValid)
                    {
                        // A hash mismatch fails this attempt: the caller moves on to the next
                        // mirror and re-enqueues the chunk once every mirror has failed.
                        _logger.LogError("Hash mismatch for " + downloadRequest.FileName.Split("/").Last() + ". Re-enqueued for retry.");
                        await _serverLogger.LogError("Hash mismatch for " + downloadRequest.FileName + ". Re-enqueued");
                        throw new InvalidOperationException("Hash mismatch. File corrupted or tampered.");
                    }

                    // Write verified data to disk
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // FileMode.Create replaces any file already at the path.
                    using var verifiedFile = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                    await memoryStream.CopyToAsync(verifiedFile, 81920, _cancellationTokenSource.Token);
                    await verifiedFile.FlushAsync(_cancellationTokenSource.Token);
                    // Several workers add to the total, so the addition is atomic.
                    Interlocked.Add(ref totalDownloadedBytes, verifiedFile.Length);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error validating file " + downloadRequest.FileName.Split("/").Last() + ": " + ex.Message);
                    await _serverLogger.LogError("Error validating file " + downloadRequest.FileName + ": " + ex.Message, ex.ToString());
                    throw;
                }
            });
        }



        /// <summary>
        /// The percentage is the number of files now in the folder over the chunk count, e.g. 50
        /// files of 200 chunks gives 25. Chunks skipped because they already existed are counted
        /// too.
        /// </summary>
        void ReportProgress(string tempDestinationFolder,int totalCount)
        {
            var incrementalPercentage = ((double)Directory.GetFiles(tempDestinationFolder).Length / _totalChunksCount) * 100;
            DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventsArgs(incrementalPercentage,totalDownloadedBytes));
        }

        /// <summary>
        /// -1 means no fixed mirror. Any other value makes every worker use that index for every
        /// chunk.
        /// </summary>
        private int workingUrlIndex = -1;
        private HashSet<int> failedUrls = [];
        private int maxParallelThreads = 2;



        /// <summary>
        /// Starts StartDownloads on a background task and returns at once, with errors sent to the
        /// log handler. The queue must already be filled.
        /// </summary>
        public void DownloadFile(string FileUrl, string courseId, string extenstion)
        {
            Task.Run(async () =>
            {
                await StartDownloads();
            }).FireAndForgetSafeAsync((ex) =>
            {
                _logger.LogError(ex, "download failed or cancelled");
            });
        }

        public void QueueDownload(string downloadingItemId)
        {
            DownloadingItemId = downloadingItemId;
        }

        /// <summary>
        /// Resets all run state and creates a new token source, so a cancel of an earlier run does
        /// not stop this one, then fills the queue. Returns true when metadata came back, and false
        /// when it was null or anything threw.
        /// </summary>
        public async Task<bool> QueueChunkedDownload(string courseId, string courseItemId, string downloadingItemId,int maxParallelDownloads)
        {
            _totalDownloads = 0;
            _completedDownloads = 0;
            _failedDownloads = 0;
            _totalChunksCount = 0;
            totalDownloadedBytes = 0; 
            _downloadQueue.Clear();
            permanentlyFailed.Clear();
            _consecutiveFailingLimit = 3;
            workingUrlIndex = -1;
            failedUrls.Clear();
            _cancellationTokenSource = new CancellationTokenSource();

            var db = await _db.GetDatabaseInstance();

            var userInfo = _userInfoContainer.getUserInfo();

            var bestUrlInfo = _userInfoContainer.getMirrorTestInfo();

            string? defaultUrl = null;
            // The tested best mirror is used only when it is longer than 10 characters and the
            // user config has a test path. That path is cut from it to give the base URL passed to
            // the metadata call.
            if (bestUrlInfo != null && bestUrlInfo.BestUrl != null && bestUrlInfo.BestUrl.Length > 10 && userInfo != null && userInfo.personal_info != null && userInfo.personal_info.burl_config != null)
                defaultUrl = bestUrlInfo.BestUrl.Replace(userInfo.personal_info.burl_config.test_path, "");



            var mobileNumber = userInfo?.personal_info?.mobile ?? "default";
            // Prepare directories
            string destinationRootFolder = Path.Combine(FileSystem.Current.AppDataDirectory, PlatformStorage.BASE_EXTRACTED_PATH, mobileNumber, courseId);
            if (!Directory.Exists(destinationRootFolder))
                Directory.CreateDirectory(destinationRootFolder);

            string destinationFolder = Path.Combine(destinationRootFolder, courseItemId ?? "");
            if (!Directory.Exists(destinationFolder))
                Directory.CreateDirectory(destinationFolder);

            try
            {
                DownloadingItemId = downloadingItemId;
                _logger.LogError($"before - {courseId} - {courseItemId} - {downloadingItemId}");
                DownloadMetadata? data = await _chunkDecryptor.GenerateMetadata(courseId, courseItemId, downloadingItemId, defaultUrl??"");
                if (data != null)
                {
                    for (int i = 0; i < data.metadata.Length; i++)
                    {
                        // Each chunk file is named by the last segment of its metadata path, e.g.
                        // "a/b/c.ts" gives "c.ts".
                        var destinationPath = Path.Combine(destinationFolder, data.metadata[i].Split("/", StringSplitOptions.RemoveEmptyEntries).Last());
                        var fileUrl = data.burl.Select((url) => $"https://{url}{data.metadata[i]}").ToArray();
                        _downloadQueue.Enqueue(new DownloadRequest(fileUrl, destinationPath, destinationFolder, data.metadata[i], data.hds, data.dataHashPair[i]));
                        Interlocked.Increment(ref _totalDownloads);
                    }
                    _totalChunksCount = data.metadata.Length;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to initialize chd");
                return false;
            }
        }

        /// <summary>
        /// Workers see the flag only before their next chunk, so a download already in progress
        /// runs to its end.
        /// </summary>
        public void PauseCurrentDownload()
        {
            _isPaused = true;
            _logger.LogInformation("Download paused.");
        }

        public void ResumeCurrentDownload()
        {
            _isPaused = false;
            _logger.LogInformation("Download resumed.");
        }

        public string GetCurrentDownloadingFileId()
        {
            return DownloadingItemId;
        }

        /// <summary>
        /// Always reports Running, whatever the workers are doing.
        /// </summary>
        public DownloadStatus GetCurrentDownloadStatus()
        {
            return DownloadStatus.Running;
        }

        /// <summary>
        /// Clears only the pause flag and the byte total. The token source and HTTP client are left
        /// as they are.
        /// </summary>
        public void Dispose()
        {
            _isPaused = false;
            totalDownloadedBytes = 0;
        }

        /// <summary>
        /// Aborts requests in flight and lets paused workers wake and exit. The next
        /// QueueChunkedDownload creates a new token source.
        /// </summary>
        public void Cancel()
        {
            _cancellationTokenSource.Cancel();
            _isPaused = false;
        }
    }
}
