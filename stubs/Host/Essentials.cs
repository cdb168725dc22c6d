// Part of the stand-in for the Windows host (src/WinUI): what Windows gives the app and MAUI can't give here:
// the dialogs (answered on the console or from queues), the file dialog, and the Essentials services.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;

namespace LantaVia.Host;

// Answers DisplayAlert / DisplayActionSheet / DisplayPrompt from the typed queues, else from answers given
// ahead (Answer with none open), else waits for Answer (HeadlessApp.Interactive) or takes the default
// (alert: accept; sheet: cancel; prompt: initial value).
public sealed class Dialogs
{
    public ConcurrentQueue<bool> AlertAnswers { get; } = new();
    public ConcurrentQueue<string?> ActionSheetAnswers { get; } = new();
    public ConcurrentQueue<string?> PromptAnswers { get; } = new();
    // One line a dialog: "alert 'title' 'message' [buttons] -> answer".
    public ConcurrentQueue<string> Log { get; } = new();
    // The dialog waiting for Answer; null when none.
    public string? Pending => _pending?.Text;
    readonly ConcurrentQueue<string> _ahead = new();
    sealed record Open(string Text, Func<string, bool> Resolve);
    Open? _pending;

    public Task<bool> Alert(AlertArguments a)
    {
        var text = $"alert '{a.Title}' '{a.Message}' [{string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(x => x != null))}]";
        if (AlertAnswers.TryDequeue(out var r)) return Done(text, r, r ? a.Accept : a.Cancel);
        return Ask(text, s => a.Cancel == null || !(Is(s, a.Cancel) || Is(s, "no") || Is(s, "cancel") || s == "2"), true, v => v ? a.Accept : a.Cancel);
    }

    public Task<string> ActionSheet(ActionSheetArguments a)
    {
        var all = (a.Buttons ?? []).Append(a.Destruction).Append(a.Cancel).Where(b => b != null).ToList();
        var text = $"sheet '{a.Title}' [{string.Join(" / ", all.Select((b, i) => $"{i + 1}:{b}"))}]";
        if (ActionSheetAnswers.TryDequeue(out var r)) return Done(text, r!, r);
        return Ask(text, s => int.TryParse(s, out var n) && n >= 1 && n <= all.Count ? all[n - 1] : all.FirstOrDefault(b => Is(s, b)) ?? s, a.Cancel, v => v);
    }

    public Task<string> Prompt(PromptArguments a)
    {
        var text = $"prompt '{a.Title}' '{a.Message}' [{a.Accept} / {a.Cancel}] initial '{a.InitialValue}'";
        if (PromptAnswers.TryDequeue(out var r)) return Done(text, r!, r);
        return Ask(text, s => s == a.Cancel ? null! : s, a.InitialValue, v => v);
    }

    // Answers the open dialog; with none open, keeps the answer for the next one. True if one was open.
    public bool Answer(string text)
    {
        if (Interlocked.Exchange(ref _pending, null) is { } p && p.Resolve(text)) return true;
        _ahead.Enqueue(text);
        return false;
    }

    static bool Is(string a, string? b) => string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    Task<T> Done<T>(string text, T value, string? shown)
    {
        Log.Enqueue($"{text} -> {shown ?? "(none)"}");
        Console.WriteLine($"[dialog] {text} -> {shown ?? "(none)"}");
        return Task.FromResult(value);
    }

    Task<T> Ask<T>(string text, Func<string, T> map, T fallback, Func<T, string?> show)
    {
        if (_ahead.TryDequeue(out var s)) { var v = map(s); return Done(text, v, show(v)); }
        if (!HeadlessApp.Interactive) return Done(text, fallback, show(fallback) + " (default)");
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending = new Open(text, ans => { var v = map(ans); Log.Enqueue($"{text} -> {show(v) ?? "(none)"}"); return tcs.TrySetResult(v); });
        Console.WriteLine($"[dialog] {text}\n         reply with: answer <text>");
        return tcs.Task;
    }
}

// The file dialog (WindowsAPICodePack's CommonOpenFileDialog): answered from Queue, else waits for Pick
// (HeadlessApp.Interactive), else cancelled.
public sealed class FilePicks
{
    public ConcurrentQueue<string?> Queue { get; } = new();
    BlockingCollection<string?>? _waiting;
    public bool IsWaiting => _waiting != null;

    public string? Ask(string what)
    {
        if (!Queue.TryDequeue(out var r) && HeadlessApp.Interactive)
        {
            Console.WriteLine($"[file dialog] {what}\n              reply with: pick <path>  (or: pick to cancel)");
            using var w = _waiting = new BlockingCollection<string?>();
            r = w.Take();
            _waiting = null;
        }
        Console.WriteLine($"[file dialog] {what} -> {r ?? "(cancelled)"}");
        return string.IsNullOrEmpty(r) ? null : r;
    }

    // Answers the waiting file dialog, or queues the path for the next one.
    public void Pick(string? path) { if (_waiting is { } w) w.Add(path); else Queue.Enqueue(path); }
}

// IBrowser and ILauncher: print "[browser] uri" and record what was opened.
public sealed class Opened : IBrowser, ILauncher
{
    public ConcurrentQueue<string> Uris { get; } = new();
    Task<bool> Open(string what, string kind = "browser") { Uris.Enqueue(what); Console.WriteLine($"[{kind}] {what}"); return Task.FromResult(true); }
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open(uri.ToString());
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File?.FullPath ?? "", "launcher");
    public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());
}

// String key/value store kept in a JSON file.
public class JsonFileStore(string file)
{
    readonly Dictionary<string, string> _d = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? [] : [];
    protected string? Read(string k) { lock (_d) return _d.GetValueOrDefault(k); }
    protected void Change(Action<Dictionary<string, string>> f) { lock (_d) { f(_d); File.WriteAllText(file, JsonSerializer.Serialize(_d)); } }
}

// Kept in a file so that sign-in survives a restart.
public sealed class FileSecureStorage(string file) : JsonFileStore(file), ISecureStorage
{
    public Task<string?> GetAsync(string key) => Task.FromResult(Read(key));
    public Task SetAsync(string key, string value) { Change(d => d[key] = value); return Task.CompletedTask; }
    public bool Remove(string key) { var had = Read(key) != null; Change(d => d.Remove(key)); return had; }
    public void RemoveAll() => Change(d => d.Clear());
}

public sealed class FilePreferences(string file) : JsonFileStore(file), IPreferences
{
    static string K(string key, string? shared) => shared + "|" + key;
    public bool ContainsKey(string key, string? sharedName = null) => Read(K(key, sharedName)) != null;
    public void Remove(string key, string? sharedName = null) => Change(d => d.Remove(K(key, sharedName)));
    public void Clear(string? sharedName = null) => Change(d => { foreach (var k in d.Keys.Where(k => k.StartsWith(sharedName + "|")).ToList()) d.Remove(k); });
    public void Set<T>(string key, T value, string? sharedName = null) => Change(d => d[K(key, sharedName)] = JsonSerializer.Serialize(value));
    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        try { return Read(K(key, sharedName)) is { } s && JsonSerializer.Deserialize<T>(s) is { } v ? v : defaultValue; }
        catch (JsonException) { return defaultValue; }
    }
}

public sealed class DataFileSystem(string dataDir) : IFileSystem
{
    public string AppDataDirectory => dataDir;
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string f) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, f)));
    public Task<bool> AppPackageFileExistsAsync(string f) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, f)));
}

public sealed class OnlineConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}

public sealed class HostAppInfo : IAppInfo
{
    public string PackageName => "com.lantavia.app";
    public string Name => "LantaVia";
    public string VersionString => "1.0.0";
    public Version Version => new(1, 0, 0);
    public string BuildString => "1";
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

// A Windows 10 desktop, as the Windows head reports.
public sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Headless PC";
    public string Manufacturer => "LantaVia Host";
    public string Name => Environment.MachineName;
    public string VersionString => Version.ToString();
    public Version Version => new(10, 0, 19045);
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}
