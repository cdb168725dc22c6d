// Stands in for the app's API servers (secure, msecure, api, api.portal, media-api: all under /api/),
// its video mirrors and its upload targets: one Kestrel process on 127.0.0.1 over HTTPS.
// The certificate is self-signed for 127.0.0.1/localhost, kept in ~/.local/share/LantaVia.StubServer
// and put in the CurrentUser Root store, which .NET on Linux trusts without root. The key that
// signs bearer tokens is kept there too, so a sign-in outlives a restart of the server.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace LantaVia.StubServer;

public sealed class RunningServer : IAsyncDisposable
{
    readonly WebApplication app;
    internal RunningServer(WebApplication app, ServerState state) { this.app = app; State = state; }
    /// <summary>"https://127.0.0.1:PORT/"</summary>
    public string BaseUrl => State.BaseUrl;
    public ServerState State { get; }
    public async ValueTask DisposeAsync() { await app.StopAsync(); await app.DisposeAsync(); }
}

public static class ServerRunner
{
    /// <summary>Starts the server on 127.0.0.1 (a free port when 0), seeded from the embedded seed.json or seedPath.</summary>
    public static async Task<RunningServer> StartAsync(int port = 0, string? seedPath = null)
    {
        var (cert, tokenKey) = Certificate.GetTrusted();
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<IHostLifetime, NoLifetime>(); // leaves Ctrl+C and SIGTERM to the process that hosts it
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(cert)));
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        ServerState state = null!;
        // Counts requests in flight, so a test can wait for the app to go quiet before it closes it.
        app.Use(async (ctx, next) =>
        {
            Interlocked.Increment(ref state.InFlight);
            try { await next(); }
            finally { state.LastRequestEnded = DateTime.UtcNow; Interlocked.Decrement(ref state.InFlight); }
        });
        Api.Map(app, () => state);
        await app.StartAsync();
        var bound = new Uri(app.Urls.First()).Port;
        string seed = seedPath != null ? await File.ReadAllTextAsync(seedPath)
            : await new StreamReader(typeof(ServerRunner).Assembly.GetManifestResourceStream("seed.json")!).ReadToEndAsync();
        state = new ServerState(seed, $"127.0.0.1:{bound}", tokenKey);
        return new RunningServer(app, state);
    }
}

sealed class NoLifetime : IHostLifetime
{
    public Task WaitForStartAsync(CancellationToken _) => Task.CompletedTask;
    public Task StopAsync(CancellationToken _) => Task.CompletedTask;
}

public static class Program
{
    /// <summary>dotnet run --project stubs/Server [-- --port N] (default 5443, or LANTAVIA_SERVER_PORT)</summary>
    public static async Task Main(string[] args)
    {
        int i = Array.IndexOf(args, "--port");
        int port = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1])
            : int.TryParse(Environment.GetEnvironmentVariable("LANTAVIA_SERVER_PORT"), out var p) ? p : 5443;
        await using var server = await ServerRunner.StartAsync(port);
        Console.WriteLine($"LantaVia stand-in server listening on {server.BaseUrl}");
        Console.WriteLine($"Point the app at it with LANTAVIA_API_URL={server.BaseUrl}  (Ctrl+C stops)");
        var done = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.TrySetResult(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.TrySetResult();
        await done.Task;
    }
}

static class Certificate
{
    const string Subject = "CN=LantaVia stand-in server (127.0.0.1)";

    /// <summary>Loads (or makes once) the persisted certificate and token key, and makes sure the Root store of this user holds the certificate, and no older one.</summary>
    public static (X509Certificate2, byte[]) GetTrusted()
    {
        var data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        var dir = Path.Combine(data is { Length: > 0 } ? data : Path.GetTempPath(), "LantaVia.StubServer");
        Directory.CreateDirectory(dir);
        using var lockFile = Lock(Path.Combine(dir, ".lock"));
        var keyPath = Path.Combine(dir, "token.key");
        if (!File.Exists(keyPath)) File.WriteAllBytes(keyPath, RandomNumberGenerator.GetBytes(32));
        var path = Path.Combine(dir, "localhost.pfx");
        X509Certificate2? cert = null;
        try { if (File.Exists(path)) cert = X509CertificateLoader.LoadPkcs12FromFile(path, null); } catch (CryptographicException) { }
        if (cert == null || cert.NotAfter < DateTime.Now.AddDays(30))
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest(Subject, key, HashAlgorithmName.SHA256);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback); san.AddDnsName("localhost");
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyCertSign, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            using var made = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
            var pfx = made.Export(X509ContentType.Pfx);
            File.WriteAllBytes(path + ".tmp", pfx);
            File.Move(path + ".tmp", path, true);
            cert = X509CertificateLoader.LoadPkcs12(pfx, null);
        }
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        bool present = false;
        foreach (var c in store.Certificates)
            if (c.Subject == cert.Subject) { if (c.Thumbprint == cert.Thumbprint) present = true; else store.Remove(c); }
        if (!present) store.Add(X509CertificateLoader.LoadCertificate(cert.RawData));
        return (cert, File.ReadAllBytes(keyPath));
    }

    static FileStream Lock(string path)
    {
        for (int i = 0; ; i++)
            try { return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
            catch (IOException) when (i < 200) { Thread.Sleep(50); }
    }
}
