// Stand-in for the NuGet package "Downloader": the members LantaVia calls (DownloadService,
// DownloadConfiguration, DownloadStatus and the event args). One HTTP GET streamed to a file,
// with progress, pause/resume (reading stops until resumed) and cancel.
using System.ComponentModel;

namespace Downloader;

public enum DownloadStatus { None, Created, Running, Paused, Completed, Stopped, Failed }

public class DownloadConfiguration
{
    /// <summary>Accepted; the stand-in always fetches the file as one stream.</summary>
    public int ChunkCount { get; set; } = 1;
    public int ParallelCount { get; set; } = 1;
    public bool ParallelDownload { get; set; }
    /// <summary>Sets the file to its full length before the bytes arrive.</summary>
    public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
    /// <summary>Fails the download with an IOException when the drive has less free space than the file.</summary>
    public bool CheckDiskSizeBeforeDownload { get; set; }
}

/// <summary>
/// Carries no data in this stub, while the library's DownloadStartedEventArgs also gives the file
/// name and the total size.
/// </summary>
public class DownloadStartedEventArgs : EventArgs { }

public class DownloadProgressChangedEventArgs : EventArgs
{
    public DownloadProgressChangedEventArgs(long received, long total)
    {
        ReceivedBytesSize = received;
        TotalBytesToReceive = total;
        ProgressPercentage = total > 0 ? received * 100.0 / total : 0;
    }
    public double ProgressPercentage { get; }
    public long TotalBytesToReceive { get; }
    public long ReceivedBytesSize { get; }
}

public class DownloadService : IDisposable
{
    readonly DownloadConfiguration _options;
    readonly HttpClient _http = new();
    readonly object _gate = new();
    CancellationTokenSource _cts = new();
    TaskCompletionSource? _resumed; // non-null while paused

    public DownloadService(DownloadConfiguration options)
    {
        _options = options;
        Status = DownloadStatus.Created;
    }

    public DownloadStatus Status { get; private set; }

    public event EventHandler<DownloadStartedEventArgs>? DownloadStarted;
    public event EventHandler<DownloadProgressChangedEventArgs>? ChunkDownloadProgressChanged;
    public event EventHandler<AsyncCompletedEventArgs>? DownloadFileCompleted;

    /// <summary>Never throws for a failed transfer: the outcome goes to DownloadFileCompleted.</summary>
    public async Task DownloadFileTaskAsync(string address, string fileName)
    {
        lock (_gate)
        {
            if (_cts.IsCancellationRequested) { _cts.Dispose(); _cts = new(); }
            _resumed = null;
            Status = DownloadStatus.Running;
        }
        var token = _cts.Token;
        Exception? error = null;
        try
        {
            // Makes one GET and writes through FileMode.Create, so a new call after a stop starts
            // again from byte zero. The library can resume a stopped download from its
            // DownloadPackage.
            using var response = await _http.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            long total = response.Content.Headers.ContentLength ?? 0;
            var full = Path.GetFullPath(fileName);
            if (_options.CheckDiskSizeBeforeDownload && total > 0)
            {
                var free = new DriveInfo(Path.GetPathRoot(full)!).AvailableFreeSpace;
                if (free < total)
                    throw new IOException($"Not enough free space for {fileName}: {total} bytes needed, {free} free.");
            }
            DownloadStarted?.Invoke(this, new DownloadStartedEventArgs());
            await using (var file = new FileStream(full, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                if (_options.ReserveStorageSpaceBeforeStartingDownload && total > 0) file.SetLength(total);
                await using var body = await response.Content.ReadAsStreamAsync(token);
                var buffer = new byte[81920];
                long received = 0;
                while (true)
                {
                    var paused = _resumed;
                    if (paused != null) await paused.Task.WaitAsync(token);
                    int n = await body.ReadAsync(buffer, token);
                    if (n == 0) break;
                    await file.WriteAsync(buffer.AsMemory(0, n), token);
                    received += n;
                    // Reports totals for the whole file. In the library this event reports each
                    // chunk's own progress, and DownloadProgressChanged, which this stub lacks,
                    // reports the whole file.
                    ChunkDownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(received, total));
                }
                if (total <= 0 || received != total)
                {
                    if (total > 0 && received < total) throw new IOException($"Connection closed after {received} of {total} bytes.");
                    file.SetLength(received);
                    ChunkDownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(received, received));
                }
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex) { error = ex; }

        bool cancelled = token.IsCancellationRequested;
        lock (_gate)
            Status = cancelled ? DownloadStatus.Stopped : error != null ? DownloadStatus.Failed : DownloadStatus.Completed;
        DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null));
    }

    public void Pause()
    {
        lock (_gate)
        {
            if (Status != DownloadStatus.Running) return;
            _resumed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Status = DownloadStatus.Paused;
        }
    }

    public void Resume()
    {
        TaskCompletionSource? r;
        lock (_gate)
        {
            if (Status != DownloadStatus.Paused) return;
            r = _resumed;
            _resumed = null;
            Status = DownloadStatus.Running;
        }
        r?.TrySetResult();
    }

    /// <summary>Stops the transfer; DownloadFileCompleted follows with Cancelled = true.</summary>
    public void CancelAsync()
    {
        lock (_gate) _cts.Cancel();
    }

    public void Dispose()
    {
        CancelAsync();
        _http.Dispose();
    }
}
