/*
 * Defines the download contract shared by the single-file and multi-file interfaces: control
 * methods, three events, their delegate types and the argument classes they carry. The delegates
 * are nested in the interface, so implementers import them with a static using.
 */
using Downloader;
using LantaVia.Storage.OnlyDbModels;

namespace LantaVia.ApiService;

public interface IFileDownloader
{
    event DownlaodProgressChangedEventHandler DownloadProgressChanged;
    event DownlaodProgressCompleteEventHandler DownloadCompletedChanged;
    event DownlaodFailedEventHandler DownloadFailed;

    void DownloadFile(string FileUrl, string courseId, string extenstion);
    Task<bool> QueueChunkedDownload(
        string courseId,
        string courseItemId,
        string downloadingItemId,
        int maxParallelDownloads
    );
    void PauseCurrentDownload();
    void ResumeCurrentDownload();
    string GetCurrentDownloadingFileId();
    DownloadStatus GetCurrentDownloadStatus();
    void Dispose();
    void Cancel();

    public delegate void DownlaodProgressChangedEventHandler(
        object sender,
        DownloadProgressChangedEventsArgs e
    );

    public delegate void DownlaodProgressCompleteEventHandler(
        object sender,
        DownloadCompletedChangedEventsArgs e
    );

    public delegate void DownlaodFailedEventHandler(object sender, DownloadFailedEventArgs e);

    /// <summary>
    /// These default bodies do nothing, so an implementer that omits a QueueDownload overload gets
    /// a no-op. GenericFileDownloader supplies its own single-argument version.
    /// </summary>
    void QueueDownload(string downloadingItemId, string[] fileUrls)
    {
    }

    void QueueDownload(string downloadingItemId)
    {
    }
}

public class DownloadFailedEventArgs : EventArgs { }

public class DownloadCompletedChangedEventsArgs : EventArgs { }

public class DownloadProgressChangedEventsArgs : EventArgs
{
    public double Percentage { get; }
    public long Bytes { get; }

    /// <summary>
    /// Percentage runs 0 to 100 as reported by the library. GenericFileDownloader passes received
    /// bytes as Bytes during progress and the total size in its final completion event.
    /// </summary>
    public DownloadProgressChangedEventsArgs(double Percentage, long bytes)
    {
        this.Percentage = Percentage;
        this.Bytes = bytes;
    }
}

/// <summary>
/// Downloads one file from a list of mirror addresses.
/// </summary>
public interface ISingleFileDownloader : IFileDownloader { }

/// <summary>
/// Downloads a video as many chunks in parallel.
/// </summary>
public interface IMultiFileDownloader : IFileDownloader { }
