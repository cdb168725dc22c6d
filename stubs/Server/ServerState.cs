// Stands in for the app's API servers, video mirrors and upload targets: the in-memory state they
// act on, seeded from seed.json, plus the files made at start (study-material PDFs, video chunks,
// watermark and course images, the mirror test file).
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LantaVia.StubServer;

/// <summary>
/// Holds the in-memory state behind the API, built from seed.json text whose "{host}" markers are
/// replaced with the bound host and whose "@+2d"-style strings become UTC timestamps relative to
/// start. Students get their devices and a REGISTER history entry each, and nested course items are
/// flattened into Items with parent and child links. For each item the state also makes PDFs for
/// its files, and for VIDEO items it makes random chunks with SHA-256 hashes. Tokens carry the hex
/// student id plus a truncated HMAC, and ByToken checks length, revocation and that MAC before
/// looking the student up. Gate serialises changes such as ApproveExtension.
/// </summary>
public sealed class Device
{
    public string Id = "", DeviceId = "", Name = "", Type = "C", OsType = "WINDOWS", UserAgent = "", Comment = "";
    public bool IsActive = true, IsRegistered = true;
    public DateTime Created = DateTime.UtcNow, Updated = DateTime.UtcNow;
}

public sealed class Student
{
    public string Id = "", Mobile = "", Name = "", Email = "", Ck = "";
    public int Sid, RemainingDeviceChanges;
    public JsonObject Info = new();
    /// <summary>Enrolled course id → {enrolled_on, expires_on}. Other seed courses are listed locked.</summary>
    public JsonObject Courses = new();
    public List<Device> Devices = new();
    public List<JsonObject> DeviceHistory = new();
    /// <summary>The registered device holding the session; a call from another registered device gets S0004.</summary>
    public string? SessionDevice, SkippedVersion;
    public HashSet<string> DismissedNotifications = new();
    public Dictionary<string, ExtensionRequest> Extensions = new();
    public Dictionary<string, int> ExtensionsUsed = new();
}

public sealed class ExtensionRequest { public string Status = "REQUESTED", Reason = "", Title = ""; public DateTime Created, Updated; public DateTime? ExtendedTo; }
public sealed class Item { public string Id = "", CourseId = "", Type = "", Name = ""; public string? Parent; public JsonObject Seed = new(); public List<string> Children = new(); }
public sealed class Upload { public string Slot = "", Kind = "", StudentId = ""; public string? LogId; public byte[]? Data; public string? ContentType; public DateTime? UploadedAt; }
public sealed class AnswerFile { public string Id = "", StudentId = "", FileName = ""; public byte[] Data = []; public int Pages; public bool Submitted; public DateTime Created = DateTime.UtcNow; }
public sealed class Submission { public string Id = "", StudentId = "", CourseId = "", SubjectId = "", SubjectName = "", FileId = ""; public int Questions; public DateTime Created = DateTime.UtcNow; }
public sealed class Otp { public string Code = ""; public DateTime Expires; public int Attempts; }

public sealed class ServerState
{
    public string Host { get; }
    public string BaseUrl => $"https://{Host}/";
    public JsonObject Seed { get; }
    /// <summary>V header below this → V0002 (skippable); below ForcedMinVersion → V0003.</summary>
    public int InFlight;
    public DateTime LastRequestEnded;
    public int MinVersion { get; set; }
    public int ForcedMinVersion { get; set; }
    public List<Student> Students { get; } = new();
    public Dictionary<string, JsonObject> Courses { get; } = new();
    public Dictionary<string, Item> Items { get; } = new();
    public List<JsonObject> ActivityLogs { get; } = new();
    public List<JsonObject> ErrorLogs { get; } = new();
    public List<JsonObject> AnomalyReports { get; } = new();
    /// <summary>user-log entries by userLogDetailId; each keeps every body posted or put for it, last one current.</summary>
    public Dictionary<string, List<JsonObject>> UserLogs { get; } = new();
    public ConcurrentDictionary<string, Upload> Uploads { get; } = new();
    public Dictionary<string, AnswerFile> AnswerFiles { get; } = new();
    public List<Submission> Submissions { get; } = new();
    internal readonly Dictionary<string, Otp> Otps = new();
    /// <summary>Signed-out tokens. Tokens are signed with a key kept beside the certificate, so a sign-in outlives a restart.</summary>
    internal readonly HashSet<string> Revoked = new();
    readonly byte[] tokenKey;
    internal readonly ConcurrentDictionary<string, string> Hds = new();
    internal readonly Dictionary<string, byte[]> Pdfs = new();
    internal readonly Dictionary<string, List<(string Path, byte[] Data, string Hash)>> Chunks = new();
    /// <summary>Awaited with a chunk's path before the mirror serves it (a test holds a chunk back with it); null: served at once.</summary>
    public Func<string, Task>? BeforeChunk { get; set; }
    internal readonly byte[] MirrorTestFile = RandomNumberGenerator.GetBytes(512 * 1024);
    internal readonly SemaphoreSlim Gate = new(1, 1);
    readonly Dictionary<string, string> lastOtp = new();
    int counter = 100;

    public ServerState(string seedText, string host, byte[]? tokenKey = null)
    {
        Host = host;
        this.tokenKey = tokenKey ?? RandomNumberGenerator.GetBytes(32);
        Seed = (JsonObject)Resolve(JsonNode.Parse(seedText.Replace("{host}", host))!, DateTime.UtcNow)!;
        MinVersion = (int)Seed["min_version"]!; ForcedMinVersion = (int)Seed["forced_min_version"]!;
        foreach (JsonObject s in Seed["students"]!.AsArray().Cast<JsonObject>())
        {
            var st = new Student
            {
                Id = (string)s["id"]!, Sid = (int)s["sid"]!, Mobile = (string)s["mobile"]!, Name = (string?)s["name"] ?? "",
                Email = (string?)s["email"] ?? "", Ck = (string)s["ck"]!, RemainingDeviceChanges = (int?)s["remaining_device_change_request"] ?? 0,
                Info = (JsonObject?)s["info"]?.DeepClone() ?? new(), Courses = (JsonObject)s["courses"]!.DeepClone(),
            };
            foreach (var d in s["devices"]!.AsArray())
            {
                var dev = new Device { Id = NewId("dev"), DeviceId = (string)d!["device_id"]!, Name = (string)d["device_name"]!, Type = (string?)d["device_type"] ?? "C", Created = Date(d["created_on"]) };
                dev.Updated = dev.Created;
                st.Devices.Add(dev);
                st.DeviceHistory.Add(History(dev, "REGISTER", "N/A", dev.Created));
            }
            Students.Add(st);
        }
        foreach (JsonObject c in Seed["courses"]!.AsArray().Cast<JsonObject>())
        {
            var id = (string)c["id"]!;
            Courses[id] = c;
            foreach (var child in c["items"]!.AsArray()) AddItem((JsonObject)child!, id, null);
        }
    }

    void AddItem(JsonObject o, string course, string? parent)
    {
        var it = new Item { Id = (string)o["id"]!, CourseId = course, Type = (string)o["type"]!, Name = (string)o["name"]!, Parent = parent, Seed = o };
        Items[it.Id] = it;
        if (parent != null) Items[parent].Children.Add(it.Id);
        foreach (var f in o["files"]?.AsArray() ?? [])
            Pdfs[(string)f!["id"]!] = Blobs.Pdf($"{it.Name} ({(string)f["filename"]!})", (int?)f["pages"] ?? 3);
        if (it.Type == "VIDEO")
        {
            var vid = (string)o["video_id"]!;
            Chunks[vid] = Enumerable.Range(0, (int?)o["chunks"] ?? 3).Select(n =>
            {
                var data = RandomNumberGenerator.GetBytes(48 * 1024 + n * 1024);
                return ($"/{vid}/chunk{n:D3}.bin", data, Convert.ToHexStringLower(SHA256.HashData(data)));
            }).ToList();
        }
        foreach (var child in o["children"]?.AsArray() ?? []) AddItem((JsonObject)child!, course, it.Id);
    }

    /// <summary>Replaces "@+2d"/"@-90m"/"@+3h" strings with UTC timestamps relative to now.</summary>
    static JsonNode? Resolve(JsonNode? n, DateTime now)
    {
        switch (n)
        {
            case JsonObject o: foreach (var k in o.Select(p => p.Key).ToList()) o[k] = Resolve(o[k]?.DeepClone(), now); return o;
            case JsonArray a: return new JsonArray(a.Select(x => Resolve(x?.DeepClone(), now)).ToArray());
            case JsonValue v when v.TryGetValue<string>(out var s) && Regex.Match(s, @"^@([+-]\d+)([dhm])$") is { Success: true } m:
                var q = int.Parse(m.Groups[1].Value);
                return Iso(m.Groups[2].Value == "d" ? now.AddDays(q) : m.Groups[2].Value == "h" ? now.AddHours(q) : now.AddMinutes(q));
            default: return n;
        }
    }

    public static string Iso(DateTime d) => d.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
    public static DateTime Date(JsonNode? n) => n == null ? DateTime.UtcNow : DateTime.Parse((string)n!, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
    internal string NewId(string prefix) => $"{prefix}-{Interlocked.Increment(ref counter)}";
    internal static JsonObject History(Device d, string type, string ip, DateTime? at = null) => new()
    {
        ["id"] = Guid.NewGuid().ToString("N")[..12], ["device_request_type"] = type, ["device_name"] = d.Name, ["device_id"] = d.DeviceId,
        ["device_os_type"] = d.OsType, ["device_type"] = d.Type, ["created_on"] = Iso(at ?? DateTime.UtcNow), ["access_ip"] = ip,
    };

    // ---- what tests read or set ----
    public Student? StudentByPhone(string phone) => Students.Find(s => s.Mobile == phone);
    /// <summary>The OTP last made for this phone number (also printed on the console).</summary>
    public string? LastOtp(string phone) { lock (lastOtp) return lastOtp.GetValueOrDefault(phone); }
    internal string MakeOtp(string phone)
    {
        var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
        Otps[phone] = new Otp { Code = code, Expires = DateTime.UtcNow.AddMinutes(10) };
        lock (lastOtp) lastOtp[phone] = code;
        return code;
    }
    /// <summary>Token = hex(16 random bytes) + hex(student id) + first 16 bytes of HMAC-SHA256 over those, all lowercase hex.</summary>
    internal string IssueToken(Student s)
    {
        var body = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)) + Convert.ToHexStringLower(Encoding.UTF8.GetBytes(s.Id));
        return body + Mac(body);
    }
    string Mac(string body) => Convert.ToHexStringLower(HMACSHA256.HashData(tokenKey, Encoding.ASCII.GetBytes(body)))[..32];
    internal Student? ByToken(string? t)
    {
        if (t == null || t.Length < 66 || t.Length % 2 != 0 || Revoked.Contains(t) || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Mac(t[..^32])), Encoding.ASCII.GetBytes(t[^32..]))) return null;
        try { var id = Encoding.UTF8.GetString(Convert.FromHexString(t[32..^32])); return Students.Find(s => s.Id == id); }
        catch (FormatException) { return null; }
    }

    /// <summary>Approves the student's pending access-extension request for an item, extending access by the given days.</summary>
    public void ApproveExtension(string phone, string itemId, int days = 30)
    {
        Gate.Wait();
        try
        {
            var r = StudentByPhone(phone)!.Extensions[itemId];
            r.Status = "APPROVED"; r.Updated = DateTime.UtcNow; r.ExtendedTo = DateTime.UtcNow.AddDays(days);
        }
        finally { Gate.Release(); }
    }

    internal DateTime? ItemExpiry(Student s, Item it) =>
        s.Extensions.TryGetValue(it.Id, out var r) && r.ExtendedTo != null ? r.ExtendedTo
        : it.Seed["expiry"] != null ? Date(it.Seed["expiry"]) : null;
}

/// <summary>Small files made at start: PDFs with real pages and PNGs.</summary>
static class Blobs
{
    public static byte[] Pdf(string title, int pages)
    {
        static string Esc(string s) => new(s.Where(c => c < 128).SelectMany(c => c is '(' or ')' or '\\' ? new[] { '\\', c } : new[] { c }).ToArray());
        var objs = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", Enumerable.Range(0, pages).Select(i => $"{4 + 2 * i} 0 R"))}] /Count {pages} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        };
        for (int i = 0; i < pages; i++)
        {
            var text = $"BT /F1 20 Tf 72 720 Td ({Esc(title)}) Tj 0 -36 Td /F1 12 Tf (Page {i + 1} of {pages}. Study material served by the LantaVia stand-in server.) Tj ET";
            objs.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
            objs.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
        }
        var sb = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objs.Count; i++) { offsets.Add(sb.Length); sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n"); }
        int xref = sb.Length;
        sb.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
        sb.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }

    /// <summary>A grayscale PNG of w×h cells of size px, each dark when the seed's hash bit says so (a QR-like pattern).</summary>
    public static byte[] Png(string seed, int w, int h, int px)
    {
        var bits = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
        int W = w * px, H = h * px;
        var raw = new byte[H * (W + 1)];
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
            {
                int cell = (y / px) * w + x / px;
                raw[y * (W + 1) + 1 + x] = (byte)(((bits[cell / 8 % 32] >> (cell % 8)) & 1) == 1 ? 20 : 235);
            }
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        Chunk(png, "IHDR", [.. Be(W), .. Be(H), 8, 0, 0, 0, 0]);
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static byte[] Be(int v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] td = [.. Encoding.ASCII.GetBytes(type), .. data];
        uint crc = 0xFFFFFFFF;
        foreach (var b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
        s.Write(Be(data.Length)); s.Write(td); s.Write(Be((int)~crc));
    }
}
