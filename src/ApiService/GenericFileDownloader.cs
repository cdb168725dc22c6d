/*
 * Wraps the Downloader library's DownloadService to fetch one file at a time into a per-user,
 * per-course folder and republish its progress. A caller first calls QueueDownload with the item
 * id, which builds a fresh service and wires its events, then calls DownloadFile with the address
 * and extension. Library callbacks update the observable status, percentage and size properties
 * and raise this class's progress, completed and failed events, with progress throttled to about
 * once a second. Pause, resume and cancel act on the service from the latest QueueDownload.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Downloader;
using Microsoft.Extensions.Logging;
using LantaVia.Factory;
using LantaVia.Storage;
using LantaVia.Storage.OnlyDbModels;
using static LantaVia.ApiService.IFileDownloader;

namespace LantaVia.ApiService;

public partial class GenericFileDownloader : ObservableObject, ISingleFileDownloader
{
    private readonly DatabaseFactory _databaseFactory;
    private readonly ILogger<GenericFileDownloader> _logger;
    /// <summary>
    /// One configuration object shared by every service that any instance creates: a single chunk
    /// on a single thread, with disk size checked and space reserved before downloading.
    /// </summary>
    internal static DownloadConfiguration DownloadOpt = new DownloadConfiguration
    {
        ChunkCount = 1, // file parts to download, default value is 1
        ParallelCount = 1, // to 1 only one thread will be used
        ParallelDownload = false,
        ReserveStorageSpaceBeforeStartingDownload = true,
        CheckDiskSizeBeforeDownload = true,
    };
    /// <summary>
    /// The CommunityToolkit generator turns each of these fields into a property that raises
    /// PropertyChanged, and the methods set those generated properties so bindings see the changes.
    /// </summary>
    [ObservableProperty]
    public DownloadStatus currentDownloadStatus;
    [ObservableProperty]
    public double downloadPercentage;
    [ObservableProperty]
    public string downloadingItemId;
    [ObservableProperty]
    private long totalByteSize;
    /// <summary>
    /// Time of the last forwarded progress event; starting at MinValue lets the first event
    /// through.
    /// </summary>
    private DateTime lastUpdateTime = DateTime.MinValue;
    private readonly TimeSpan UpdateInterval = TimeSpan.FromMilliseconds(1000);
    /// <summary>
    /// Null until QueueDownload runs, which is why Pause, Resume, Cancel and Dispose check it
    /// first.
    /// </summary>
    private DownloadService? downloader;

    public GenericFileDownloader(
        ISmallDataStorage storage,
        DatabaseFactory db,
        ILogger<GenericFileDownloader> logger
    )
    {
        _databaseFactory = db;
        _logger = logger;
        downloadingItemId = "";
        // Empty handlers keep the three events non-null even when nothing has subscribed.
        DownloadProgressChanged += delegate { };
        DownloadCompletedChanged += delegate { };
        DownloadFailed += delegate { };
    }

    public event DownlaodProgressChangedEventHandler DownloadProgressChanged;
    public event DownlaodProgressCompleteEventHandler DownloadCompletedChanged;
    public event DownlaodFailedEventHandler DownloadFailed;

    /// <summary>
    /// Must run before DownloadFile, which uses the service created here; each call builds a fresh
    /// service and disposes the previous one, detached from its handlers.
    /// </summary>
    public void QueueDownload(string downloadingItemId)
    {
        DownloadingItemId = downloadingItemId;
        if (downloader != null)
        {
            downloader.DownloadStarted -= OnDownloadStarted;
            downloader.ChunkDownloadProgressChanged -= OnDownloadProgressChanged;
            downloader.DownloadFileCompleted -= OnDownloadFileCompleted;
            downloader.Dispose();
        }
        downloader = new DownloadService(DownloadOpt);
        downloader.DownloadStarted += OnDownloadStarted;
        downloader.ChunkDownloadProgressChanged += OnDownloadProgressChanged;
        downloader.DownloadFileCompleted += OnDownloadFileCompleted;
    }

    private void OnDownloadFileCompleted(object? sender, AsyncCompletedEventArgs e)
    {
        // Cleared on every outcome, so GetCurrentDownloadingFileId returns empty once a download
        // ends.
        DownloadingItemId = "";
        // A cancelled download ends in the Stopped status and a failed one in Failed, with
        // DownloadFailed raised; only completed ones report the final progress event.
        if (e.Cancelled)
        {
            this.CurrentDownloadStatus = DownloadStatus.Stopped;
            return;
        }
        if (e.Error != null)
        {
            _logger.LogWarning(e.Error, "download failed");
            this.CurrentDownloadStatus = DownloadStatus.Failed;
            DownloadFailed?.Invoke(this, new DownloadFailedEventArgs());
            return;
        }
        this.CurrentDownloadStatus = DownloadStatus.Completed;
        DownloadedFileModel downloadedFileModel = new DownloadedFileModel();
        downloadedFileModel.Id = this.DownloadingItemId;
        // The completion is published as a progress event at 100 percent carrying the total size,
        // then as DownloadCompletedChanged.
        DownloadProgressChanged?.Invoke(
            this,
            new DownloadProgressChangedEventsArgs(100, this.TotalByteSize)
        );
        DownloadCompletedChanged?.Invoke(this, new DownloadCompletedChangedEventsArgs());
    }

    private void OnDownloadProgressChanged(
        object? sender,
        Downloader.DownloadProgressChangedEventArgs e
    )
    {
        var now = DateTime.Now;
        // Forwards at most one event per second, and always forwards the 100 percent one. With
        // calls at 0, 400 and 1100 ms, the first passes against MinValue, the second is dropped,
        // and the third passes since 1100 − 0 ≥ 1000.
        if (now - lastUpdateTime >= UpdateInterval || e.ProgressPercentage == 100)
        {
            lastUpdateTime = now;
            TotalByteSize = e.TotalBytesToReceive;
            CurrentDownloadStatus = DownloadStatus.Running;
            DownloadPercentage = e.ProgressPercentage;
            // The event carries the bytes received so far, while TotalByteSize keeps the total for
            // the completion event.
            DownloadProgressChanged?.Invoke(
                this,
                new DownloadProgressChangedEventsArgs(e.ProgressPercentage, e.ReceivedBytesSize)
            );
        }
    }

    private void OnDownloadStarted(object? sender, DownloadStartedEventArgs e)
    {
        CurrentDownloadStatus = DownloadStatus.Running;
    }

    /// <summary>
    /// Returns to the caller at its first await, so the outcome arrives only through the events and
    /// status properties.
    /// </summary>
    public async void DownloadFile(string FileUrl, string courseId, string extenstion)
    {
        var db = await _databaseFactory.GetDatabaseInstance();
        // Falls back to the folder name "default" when no user info or no mobile number is stored.
        string mobile = (await db.GetUserInfoAsync())?.personal_info?.mobile ?? "default";
        string directoryPath = null;

        // Zip files go to LorveRix/mobile/courseId and pdf files to
        // LorveRix/StudyMaterial/mobile/courseId. Any other extension fails the download.
        if (extenstion.Contains(".zip"))
        {
            // Matching uses Contains, so ".zip" anywhere in the extension text picks this branch,
            // and zip is tested before pdf.
            directoryPath = Path.Combine(
                FileSystem.Current.AppDataDirectory,
                "LorveRix",
                mobile,
                courseId
            );
        }
        else if (extenstion.Contains(".pdf"))
        {
            directoryPath = Path.Combine(
                FileSystem.Current.AppDataDirectory,
                "LorveRix",
                "StudyMaterial",
                mobile,
                courseId
            );
        }
        else
        {
            // Raised before any state changes, so the status and queued item id keep their values.
            DownloadFailed?.Invoke(this, new DownloadFailedEventArgs());
            return;
        }

        // Check if the directory exists, if not, create it
        if (!Directory.Exists(directoryPath))
        {
            // CreateDirectory also creates any missing parent folders along the path.
            Directory.CreateDirectory(directoryPath);
        }

        // Combine the directory path with the filename to get the full file path
        string fileName = $"{DownloadingItemId + extenstion}";
        // For example, item id "abc" with ".pdf" gives "abc.pdf" inside the chosen folder.
        string filePath = Path.Combine(directoryPath, fileName);
        string address = FileUrl;
        // Uses the service built by QueueDownload, whose completion, cancellation and errors are
        // then reported through OnDownloadFileCompleted.
        await downloader.DownloadFileTaskAsync(address, filePath);
    }

    public void PauseCurrentDownload()
    {
        try
        {
            // Only a running download is paused; any other state leaves everything as it is, and
            // failures are logged and swallowed.
            if (downloader != null && downloader.Status == DownloadStatus.Running)
            {
                downloader.Pause();
                CurrentDownloadStatus = DownloadStatus.Paused;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
            _logger.LogWarning(ex, "error in pausing download");
        }
    }

    public void ResumeCurrentDownload()
    {
        try
        {
            // Acts only when the library reports Paused, mirroring the check in
            // PauseCurrentDownload.
            if (downloader != null && downloader.Status == DownloadStatus.Paused)
            {
                downloader.Resume();
                CurrentDownloadStatus = DownloadStatus.Running;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
            _logger.LogWarning(ex, "error in resuming download");
        }
    }

    public string GetCurrentDownloadingFileId()
    {
        // Empty before the first QueueDownload and after any completion, cancellation or failure.
        return DownloadingItemId;
    }

    public void Dispose()
    {
        try
        {
            downloader?.Dispose();
        }
        catch (Exception ex)
        {
            // Errors from disposing are only written to the console.
            Console.Write(ex.Message);
        }
    }

    public void Cancel()
    {
        try
        {
            // Cancellation finishes through OnDownloadFileCompleted, which sets the status to
            // Stopped.
            downloader?.CancelAsync();
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
            _logger.LogWarning(ex, "error in canceling download");
        }
    }

    public DownloadStatus GetCurrentDownloadStatus()
    {
        // Returns the status tracked by this class, not the service's own Status.
        return CurrentDownloadStatus;
    }

    public Task<bool> QueueChunkedDownload(
        string courseId,
        string courseItemId,
        string downloadingItemId,
        int maxParallelDownloads
    )
    {
        throw new NotSupportedException();
    }
}
