// Stands in for the Windows host (src/WinUI, a MauiWinUIApplication): starts the app headless on plain
// net10.0 as ARCHITECTURE.md "The start" says: dispatcher, Essentials stand-ins, dialog answers, do-nothing
// handlers with a MauiContext, ShellContent pages made on each route change. Used by Program.cs and the tests.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace LantaVia.Host;

public sealed partial class HeadlessApp : IDisposable
{
    public MauiApp MauiApp { get; }
    public Application App { get; }
    public Window Window { get; }
    public IMauiContext Context { get; }
    public Dialogs Dialogs { get; }
    public Opened Opened { get; }
    public FilePicks FilePicks { get; }
    /// <summary>The app-data folder: env LANTAVIA_DATA, default LocalApplicationData/LantaVia.</summary>
    public string DataDir { get; }
    public Shell Shell => (Shell)Window.Page!;
    /// <summary>Exceptions nobody caught (async void, timers, unobserved tasks); also printed.</summary>
    public static ConcurrentQueue<Exception> Errors { get; } = new();
    /// <summary>Console mode: dialogs and the file dialog wait for `answer`/`pick` when their queue is empty.</summary>
    public static bool Interactive { get; set; }

    HeadlessApp(Func<Action<MauiAppBuilder>?, MauiApp> create, Action<MauiAppBuilder>? configure)
    {
        DataDir = Environment.GetEnvironmentVariable("LANTAVIA_DATA") is { Length: > 0 } d ? d
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LantaVia");
        Directory.CreateDirectory(DataDir);
        Dialogs = new Dialogs { Interactive = Interactive };
        Opened = new Opened();
        FilePicks = new FilePicks { Interactive = Interactive };
        DispatcherProvider.SetCurrent(InlineDispatcher.Instance); // before building: BindableObjects take it at construction
        MauiApp = create(b =>
        {
            var s = b.Services;
            s.AddSingleton<IPreferences>(new FilePreferences(Path.Combine(DataDir, "preferences.json")));
            s.AddSingleton<ISecureStorage>(new FileSecureStorage(Path.Combine(DataDir, "securestorage.json")));
            s.AddSingleton<IFileSystem>(new DataFileSystem(DataDir));
            s.AddSingleton<IConnectivity, OnlineConnectivity>();
            s.AddSingleton<IBrowser>(Opened); s.AddSingleton<ILauncher>(Opened);
            s.AddSingleton<IAppInfo, HostAppInfo>(); s.AddSingleton<IDeviceInfo, HostDeviceInfo>();
            s.AddSingleton(Dialogs); s.AddSingleton(this);
            s.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (_, _) => (_, a) => Dialogs.Alert(a));
            s.AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayActionSheet", (_, _) => (_, a) => Dialogs.ActionSheet(a));
            s.AddKeyedSingleton<Func<Page, PromptArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayPrompt", (_, _) => (_, a) => Dialogs.Prompt(a));
            configure?.Invoke(b);
        });
        Context = new MauiContext(MauiApp.Services);
        App = (Application)MauiApp.Services.GetRequiredService<IApplication>(); // its ctor sets Application.Current
        App.Handler = new HeadlessHandler(Context);
        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(Context));
        Window.Handler = new HeadlessHandler(Context);
        Window.ModalPushed += (_, e) => Attach(e.Modal);
        ((IWindow)Window).Created(); ((IWindow)Window).Activated();
        if (Window.Page is Shell shell)
        {
            Attach(shell);
            shell.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) ShowCurrent(); };
            ShowCurrent();
        }
        else if (Window.Page is { } p) Attach(p);
        HookPackages();
    }

    /// <summary>Starts the app: create is the app's MauiProgram.CreateMauiApp; configure runs just before Build().</summary>
    public static HeadlessApp Start(Func<Action<MauiAppBuilder>?, MauiApp> create, Action<MauiAppBuilder>? configure = null)
    {
        PrepareProcess();
        return new HeadlessApp(create, configure);
    }

    /// <summary>Platforms create the page behind a ShellContent lazily; so does this, on each route change.</summary>
    void ShowCurrent()
    {
        if (Shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController c) c.GetOrCreateContent();
        if (Shell.CurrentPage is { } p) Attach(p);
    }

    /// <summary>Gives an element a do-nothing handler carrying the MauiContext, if it has none.</summary>
    public void Attach(Element? e) { if (e is { Handler: null }) e.Handler = new HeadlessHandler(Context); }

    public void Dispose()
    {
        UnhookPackages();
        try { ((IWindow)Window).Destroying(); } catch (Exception ex) { Report(ex); }
        Application.Current = null;
        MauiApp.Dispose();
    }

    // ---- process-wide: unhandled exceptions, PATH for explorer.exe, the stand-in server ----
    static bool _prepared;
    static readonly object _lock = new();
    public static void Report(Exception ex)
    {
        Errors.Enqueue(ex);
        Console.WriteLine($"[unhandled] {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
    }

    static void PrepareProcess()
    {
        lock (_lock)
        {
            if (_prepared) return;
            _prepared = true;
            AppDomain.CurrentDomain.UnhandledException += (_, e) => Report((Exception)e.ExceptionObject);
            TaskScheduler.UnobservedTaskException += (_, e) => { Report(e.Exception); e.SetObserved(); };
            // explorer.exe and explorer are found on PATH (stubs/Programs/Programs.targets puts them here).
            var bin = Path.Combine(AppContext.BaseDirectory, "ExplorerPath");
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (Directory.Exists(bin) && !path.Split(Path.PathSeparator).Contains(bin))
                Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("LANTAVIA_HOST_PID", Environment.ProcessId.ToString()); // stand-ins end with us
            StartServer();
        }
    }

    /// <summary>The in-process stand-in server (stubs/Server), when LANTAVIA_API_URL was not set.</summary>
    public static LantaVia.StubServer.RunningServer? Server { get; private set; }
    static void StartServer()
    {
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANTAVIA_API_URL"))) return;
        Server = Task.Run(() => LantaVia.StubServer.ServerRunner.StartAsync()).GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("LANTAVIA_API_URL", Server.BaseUrl); // the app's ApiClient reads it
        Console.WriteLine($"[host] stand-in server at {Server.BaseUrl}");
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Server?.DisposeAsync().AsTask().Wait(2000);
    }
}

/// <summary>Answers DisplayAlert / DisplayActionSheet / DisplayPrompt: first from the typed queues, then
/// from answers given ahead (Answer with nothing open), else waits for Answer (Interactive) or gives a default.</summary>
public sealed class Dialogs
{
    public ConcurrentQueue<bool> AlertAnswers { get; } = new();
    public ConcurrentQueue<string?> ActionSheetAnswers { get; } = new();
    public ConcurrentQueue<string?> PromptAnswers { get; } = new();
    /// <summary>One line a dialog: "alert|sheet|prompt 'title' 'message' [buttons] -> answer".</summary>
    public ConcurrentQueue<string> Log { get; } = new();
    public bool Interactive { get; set; }
    /// <summary>The dialog waiting for Answer, as text; null when none.</summary>
    public string? Pending => _pending?.Text;
    readonly ConcurrentQueue<string> _ahead = new();
    sealed record Open(string Text, Func<string, bool> Resolve);
    Open? _pending;

    public Task<bool> Alert(AlertArguments a)
    {
        var text = $"alert '{a.Title}' '{a.Message}' [{a.Accept}{(a.Cancel != null ? " / " + a.Cancel : "")}]";
        bool Map(string s) => a.Cancel == null || !(Is(s, a.Cancel) || Is(s, "no") || Is(s, "false") || Is(s, "cancel") || s == "2");
        if (AlertAnswers.TryDequeue(out var r)) return Done(text, r, r ? a.Accept : a.Cancel);
        return Ask(text, Map, true, v => v ? a.Accept : a.Cancel);
    }

    public Task<string> ActionSheet(ActionSheetArguments a)
    {
        var buttons = (a.Buttons ?? []).Where(b => b != null).ToList();
        var all = buttons.Concat(new[] { a.Destruction, a.Cancel }.Where(b => b != null)).ToList();
        var text = $"sheet '{a.Title}' [{string.Join(" / ", all.Select((b, i) => $"{i + 1}:{b}"))}]";
        string Map(string s) => int.TryParse(s, out var n) && n >= 1 && n <= all.Count ? all[n - 1]
            : all.FirstOrDefault(b => Is(s, b)) ?? (Is(s, "cancel") ? a.Cancel : s);
        if (ActionSheetAnswers.TryDequeue(out var r)) return Done(text, r!, r);
        return Ask(text, Map, a.Cancel!, v => v);
    }

    public Task<string> Prompt(PromptArguments a)
    {
        var text = $"prompt '{a.Title}' '{a.Message}' [{a.Accept} / {a.Cancel}] initial '{a.InitialValue}'";
        string? Map(string s) => a.Cancel != null && s == a.Cancel ? null : s;
        if (PromptAnswers.TryDequeue(out var r)) return Done(text, r!, r);
        return Ask<string>(text, s => Map(s)!, a.InitialValue, v => v);
    }

    /// <summary>Answers the open dialog; with none open, keeps the answer for the next one. Returns true if one was open.</summary>
    public bool Answer(string text)
    {
        var p = Interlocked.Exchange(ref _pending, null);
        if (p != null && p.Resolve(text)) return true;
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
        if (!Interactive) return Done(text, fallback, show(fallback) + " (default)");
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending = new Open(text, ans => { var v = map(ans); Log.Enqueue($"{text} -> {show(v) ?? "(none)"}"); return tcs.TrySetResult(v); });
        Console.WriteLine($"[dialog] {text}\n         reply with: answer <text>");
        return tcs.Task;
    }
}

/// <summary>The file dialog (WindowsAPICodePack CommonOpenFileDialog): answered from Queue, else `pick`.</summary>
public sealed class FilePicks
{
    public ConcurrentQueue<string?> Queue { get; } = new();
    public bool Interactive { get; set; }
    BlockingCollection<string?>? _waiting;
    public bool IsWaiting => _waiting != null;

    public string? Ask(string what)
    {
        string? r;
        if (!Queue.TryDequeue(out r) && Interactive)
        {
            Console.WriteLine($"[file dialog] {what}\n              reply with: pick <path>  (or: pick to cancel)");
            using var w = _waiting = new BlockingCollection<string?>();
            r = w.Take(); _waiting = null;
        }
        Console.WriteLine($"[file dialog] {what} -> {r ?? "(cancelled)"}");
        return string.IsNullOrEmpty(r) ? null : r;
    }

    /// <summary>Answers the waiting file dialog, or queues the path for the next one.</summary>
    public void Pick(string? path) { if (_waiting is { } w) w.Add(path); else Queue.Enqueue(path); }
}

/// <summary>IBrowser and ILauncher: print "[browser] uri" and record what was opened.</summary>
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

/// <summary>String key/value store kept in a JSON file.</summary>
public class JsonFileStore(string file)
{
    readonly Dictionary<string, string> _d = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? [] : [];
    protected string? Read(string k) { lock (_d) return _d.GetValueOrDefault(k); }
    protected void Change(Action<Dictionary<string, string>> f) { lock (_d) { f(_d); File.WriteAllText(file, JsonSerializer.Serialize(_d)); } }
}

public sealed class FileSecureStorage(string file) : JsonFileStore(file), ISecureStorage
{
    public Task<string?> GetAsync(string key) => Task.FromResult(Read(key));
    public Task SetAsync(string key, string value) { Change(d => d[key] = value); return Task.CompletedTask; }
    public bool Remove(string key) { var had = Read(key) != null; Change(d => d.Remove(key)); return had; }
    public void RemoveAll() => Change(d => d.Clear());
}

/// <summary>Preferences kept in a JSON file, each value as JSON.</summary>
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
    public void ShowSettingsUI() => Console.WriteLine("[host] settings UI requested");
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>A Windows 10 desktop, as the app's Windows head would report.</summary>
public sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Headless PC";
    public string Manufacturer => "LantaVia Host";
    public string Name => Environment.MachineName;
    public string VersionString => "10.0.19045";
    public Version Version => new(10, 0, 19045);
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>Runs dispatched work at once on the caller's thread; delayed work and timers run on the thread pool.</summary>
public sealed class InlineDispatcher : IDispatcher, IDispatcherProvider
{
    public static readonly InlineDispatcher Instance = new();
    public bool IsDispatchRequired => false;
    public bool Dispatch(Action a) { a(); return true; }
    public bool DispatchDelayed(TimeSpan d, Action a) { _ = Task.Delay(d).ContinueWith(_ => CatchingContext.Run(a)); return true; }
    public IDispatcherTimer CreateTimer() => new PoolTimer();
    public IDispatcher? GetForCurrentThread() => this;

    sealed class PoolTimer : IDispatcherTimer
    {
        Timer? _t;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _t != null;
        public event EventHandler? Tick;
        public void Stop() { _t?.Dispose(); _t = null; }
        public void Start()
        {
            Stop();
            var due = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            _t = new Timer(_ => { if (!IsRepeating) Stop(); CatchingContext.Run(() => Tick?.Invoke(this, EventArgs.Empty)); }, null, due, IsRepeating ? due : Timeout.InfiniteTimeSpan);
        }
    }
}

/// <summary>Runs posted work on the thread pool and reports what it throws instead of crashing: async void
/// handlers started under it land their exceptions here.</summary>
public sealed class CatchingContext : SynchronizationContext
{
    public static readonly CatchingContext Instance = new();
    public override void Post(SendOrPostCallback d, object? state) => ThreadPool.QueueUserWorkItem(_ => Run(() => d(state)));
    public override void Send(SendOrPostCallback d, object? state) => Run(() => d(state));
    public override SynchronizationContext CreateCopy() => this;
    public static void Run(Action a)
    {
        var old = Current;
        SetSynchronizationContext(Instance);
        try { a(); } catch (Exception ex) { HeadlessApp.Report(ex); } finally { SetSynchronizationContext(old); }
    }
}

/// <summary>Do-nothing handler: makes a MauiContext reachable and sets IsPlatformEnabled; no platform view.</summary>
public sealed class HeadlessHandler(IMauiContext ctx) : IViewHandler
{
    public object? PlatformView { get; } = new();
    public IElement? VirtualView { get; private set; }
    IView? IViewHandler.VirtualView => VirtualView as IView;
    public IMauiContext? MauiContext { get; private set; } = ctx;
    public bool HasContainer { get; set; }
    public object? ContainerView => null;
    public void SetMauiContext(IMauiContext c) => MauiContext = c;
    public void SetVirtualView(IElement v) { VirtualView = v; if (v.Handler != this) v.Handler = this; }
    public void UpdateValue(string p) { }
    public void Invoke(string c, object? a = null) { }
    public void DisconnectHandler() => VirtualView = null;
    public Size GetDesiredSize(double w, double h) => Size.Zero;
    public void PlatformArrange(Rect f) { }
}
