// Stands in for the Windows host (src/WinUI, a MauiWinUIApplication): starts the app headless on plain net10.0
// as ARCHITECTURE.md "The start" says (see ../shared/notes/maui-headless.md). Used by Program.cs and the tests.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using LantaVia.StubServer;

namespace LantaVia.Host;

public sealed partial class HeadlessApp : IPlatformApplication, IDisposable
{
    public MauiApp MauiApp { get; }
    public Application App { get; }
    public Window Window { get; }
    public Shell Shell => (Shell)Window.Page!;
    public IMauiContext Context { get; }
    public IServiceProvider Services => MauiApp.Services;
    IApplication IPlatformApplication.Application => App;
    public Dialogs Dialogs { get; } = new();
    public Opened Opened { get; } = new();
    public FilePicks FilePicks { get; } = new();
    // The app-data folder: env LANTAVIA_DATA, default LocalApplicationData/LantaVia.
    public string DataDir { get; } = Environment.GetEnvironmentVariable("LANTAVIA_DATA") is { Length: > 0 } d ? d
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LantaVia");
    // Exceptions nobody caught (async void, timers, unobserved tasks); each is also printed.
    public static ConcurrentQueue<Exception> Errors { get; } = new();
    // Console mode: a dialog or file dialog with no queued answer waits for Answer/Pick.
    public static bool Interactive { get; set; }
    // The in-process stand-in server (stubs/Server); null when LANTAVIA_API_URL was set.
    public static RunningServer? Server { get; private set; }

    // Starts the app: create is MauiProgram.CreateMauiApp; configure runs just before Build().
    public static HeadlessApp Start(Func<Action<MauiAppBuilder>?, MauiApp> create, Action<MauiAppBuilder>? configure = null)
    {
        PrepareProcess();
        return new HeadlessApp(create, configure);
    }

    HeadlessApp(Func<Action<MauiAppBuilder>?, MauiApp> create, Action<MauiAppBuilder>? configure)
    {
        Directory.CreateDirectory(DataDir);
        // The log zips go to Documents, which Windows always has; where the user has none, the data folder holds it.
        if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents")))
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Directory.CreateDirectory(Path.Combine(DataDir, "Documents")).FullName);
        DispatcherProvider.SetCurrent(InlineDispatcher.Instance); // before building: BindableObjects take it when made
        var fileSystem = new DataFileSystem(DataDir);
        SetFileSystem(null, fileSystem); // as on Windows, FileSystem.Current works while the app is being built
        MauiApp = create(b =>
        {
            var s = b.Services; // Build() copies these into the Essentials facades
            s.AddSingleton<IPreferences>(new FilePreferences(Path.Combine(DataDir, "preferences.json")));
            s.AddSingleton<ISecureStorage>(new FileSecureStorage(Path.Combine(DataDir, "securestorage.json")));
            s.AddSingleton<IFileSystem>(fileSystem);
            s.AddSingleton<IConnectivity, OnlineConnectivity>();
            s.AddSingleton<IBrowser>(Opened).AddSingleton<ILauncher>(Opened);
            s.AddSingleton<IAppInfo, HostAppInfo>().AddSingleton<IDeviceInfo, HostDeviceInfo>();
            s.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (_, _) => (_, a) => Dialogs.Alert(a));
            s.AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayActionSheet", (_, _) => (_, a) => Dialogs.ActionSheet(a));
            s.AddKeyedSingleton<Func<Page, PromptArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayPrompt", (_, _) => (_, a) => Dialogs.Prompt(a));
            configure?.Invoke(b);
        });
        Context = new MauiContext(MauiApp.Services);
        IPlatformApplication.Current = this; // as MauiWinUIApplication does; the app reaches its services through it
        App = (Application)MauiApp.Services.GetRequiredService<IApplication>(); // its ctor sets Application.Current
        Attach(App);
        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(Context));
        Attach(Window);
        Window.ModalPushed += (_, e) => Attach(e.Modal);
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
        Attach(Window.Page);
        if (Window.Page is Shell shell)
        {
            Attach(shell.FlyoutContent as Element);
            shell.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) ShowCurrent(); };
            ShowCurrent();
        }
        HookPackages();
    }

    [System.Runtime.CompilerServices.UnsafeAccessor(System.Runtime.CompilerServices.UnsafeAccessorKind.StaticMethod, Name = "SetCurrent")]
    static extern void SetFileSystem([System.Runtime.CompilerServices.UnsafeAccessorType("Microsoft.Maui.Storage.FileSystem, Microsoft.Maui.Essentials")] object? _, IFileSystem? fileSystem);

    // A platform makes the page of a ShellContent when it is shown; so does this, on each route change.
    void ShowCurrent()
    {
        if (Shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController c) c.GetOrCreateContent();
        Attach(Shell.CurrentPage);
    }

    // Gives an element a do-nothing handler carrying the MauiContext, if it has none.
    public void Attach(Element? e) { if (e is { Handler: null }) e.Handler = new HeadlessHandler(Context); }

    public void Dispose()
    {
        UnhookPackages();
        try { ((IWindow)Window).Destroying(); } catch (Exception ex) { Report(ex); }
        Application.Current = null;
        IPlatformApplication.Current = null;
        MauiApp.Dispose();
    }

    public static void Report(Exception ex)
    {
        Errors.Enqueue(ex);
        Console.WriteLine($"[unhandled] {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
    }

    static readonly Lock _lock = new();
    static bool _prepared;
    static void PrepareProcess()
    {
        lock (_lock)
        {
            if (_prepared) return;
            _prepared = true;
            AppDomain.CurrentDomain.UnhandledException += (_, e) => Report((Exception)e.ExceptionObject);
            TaskScheduler.UnobservedTaskException += (_, e) => { Report(e.Exception); e.SetObserved(); };
            // explorer.exe is looked for on PATH; stubs/Programs/Programs.targets puts its stand-in here
            var bin = Path.Combine(AppContext.BaseDirectory, "ExplorerPath");
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (Directory.Exists(bin) && !path.Split(Path.PathSeparator).Contains(bin))
                Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("LANTAVIA_HOST_PID", Environment.ProcessId.ToString()); // stand-ins end with us
            PdfSharp.Fonts.GlobalFontSettings.FontResolver = new HostFontResolver(); // Windows has Arial; see Fonts.cs
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANTAVIA_API_URL"))) return;
            Server = Task.Run(() => ServerRunner.StartAsync()).GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("LANTAVIA_API_URL", Server.BaseUrl); // the app's ApiClient reads it
            Console.WriteLine($"[host] stand-in server at {Server.BaseUrl}");
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Server.DisposeAsync().AsTask().Wait(2000);
        }
    }
}

// Do-nothing handler: makes a MauiContext reachable and sets IsPlatformEnabled; no platform view.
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

// Runs dispatched work at once on the caller's thread; delayed work and timers run on the thread pool.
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

// Runs posted work on the thread pool and reports what it throws instead of crashing: async void
// handlers started under it (commands, timers, delayed work) land their exceptions here.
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
