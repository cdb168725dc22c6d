using System.Text.Json;
using LantaVia.Host;
using LantaVia.StubServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LantaVia.Tests;

/// <summary>
/// Starts the app as the Host does, against the in-process stand-in server, in a fresh data
/// folder. By default the app runs as the student's already registered laptop, so sign-in leads
/// straight to the courses.
/// </summary>
public abstract class AppTest : IDisposable
{
    public const string Phone = "9876543210";
    public const string SeedLaptop = "SEED-LAPTOP-0001";
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "lantavia-tests", Guid.NewGuid().ToString("N"));
    protected HeadlessApp App;

    protected AppTest(string? deviceId = SeedLaptop)
    {
        Directory.CreateDirectory(DataDir);
        if (deviceId != null)
            File.WriteAllText(Path.Combine(DataDir, "securestorage.json"), JsonSerializer.Serialize(new Dictionary<string, string> { ["DeviceId"] = deviceId }));
        App = Start();
    }

    protected static ServerState Server => HeadlessApp.Server!.State;

    protected Page Page => App.CurrentPage!;

    /// <summary>
    /// The app runs under the Host's context, as the Host's commands do, so a failing async void
    /// handler is reported in HeadlessApp.Errors instead of ending the test run.
    /// </summary>
    protected HeadlessApp Start()
    {
        Quiet(800).Wait();
        Environment.SetEnvironmentVariable("LANTAVIA_DATA", DataDir);
        HeadlessApp app = null!;
        CatchingContext.Run(() => app = HeadlessApp.Start(MauiProgram.CreateMauiApp));
        return app;
    }

    protected void Tap(string target, int row = 0) => CatchingContext.Run(() => App.Tap(target, row));

    protected void Type(string target, string text, int row = 0) => CatchingContext.Run(() => App.Type(target, text, row));

    protected Task GoTo(string route)
    {
        Task task = Task.CompletedTask;
        CatchingContext.Run(() => task = App.GoTo(route));
        return task;
    }

    /// <summary>
    /// Closes the app and starts it again on the same data folder.
    /// </summary>
    protected void Restart()
    {
        Quiet(800).Wait();
        App.Dispose();
        App = Start();
    }

    protected async Task Until(Func<bool> condition, int timeoutMs = 10000)
    {
        var end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.Now > end)
                throw new TimeoutException($"condition not met on {App.CurrentPage?.GetType().Name}; dialogs: {string.Join(" | ", App.Dialogs.Log)}; errors: {string.Join(" | ", HeadlessApp.Errors.Select(e => e.Message))}");
            await Task.Delay(25);
        }
    }

    /// <summary>
    /// Waits for the page, then for the requests it starts on appearing, as a user waits for a page
    /// to load before typing.
    /// </summary>
    protected async Task UntilPage<T>() where T : Page
    {
        await Until(() => App.CurrentPage is T);
        await Quiet();
    }

    /// <summary>
    /// Waits until the app has no request at the server and has sent none for a moment. The
    /// Essentials facades (secure storage, Shell.Current) are process-wide, so an app is closed, and
    /// the next one started, only when the last one has gone quiet.
    /// </summary>
    protected static async Task Quiet(int idleMs = 300)
    {
        if (HeadlessApp.Server == null)
            return;
        var end = DateTime.UtcNow.AddSeconds(8);
        do await Task.Delay(100);
        while (DateTime.UtcNow < end && (Server.InFlight > 0 || DateTime.UtcNow - Server.LastRequestEnded < TimeSpan.FromMilliseconds(idleMs)));
    }

    protected string LastAlert() => App.Dialogs.Log.LastOrDefault() ?? "";

    /// <summary>
    /// Signs in through MainPage and OtpPage with the OTP the server made.
    /// </summary>
    protected async Task SignIn(string phone = Phone)
    {
        await UntilPage<Views.MainPage>();
        Type("phoneNumber", phone);
        Tap("GetOtpButton");
        await UntilPage<Views.OtpPage>();
        Type("OtpEntry", Server.LastOtp(phone)!);
        Tap("LoginButton");
        await Until(() => App.CurrentPage is not Views.OtpPage);
    }

    public void Dispose()
    {
        Quiet(800).Wait();
        App.Dispose();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
