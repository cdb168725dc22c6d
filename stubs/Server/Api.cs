// Stands in for the app's API servers (every /api/ path its services call), its video mirrors
// (test file; chunks need the `hds` the metadata gave), file and image hosts, upload targets
// (PUT /uploads/...) and web pages (a plain page per path).
// Checks, in order: Bearer token from otp-verify/ (401); then on content calls (Access.Full):
// V < ForcedMinVersion → V0003, V < MinVersion unless skipped → V0002; no name or email → D0006;
// device D not registered: free slot for its type (S "..C/..M/..T") → D0002, limit reached with
// changes left → D0003, none left → D0001; disabled → D0005; registered as another type → D0004;
// another registered device holds the session (last used; freed by logout, removal, disabling;
// taken by devices/switch/) → S0004.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LantaVia.StubServer;

static class Api
{
    // Open: no token (OTP). Auth: token only (account, devices, logs). Full: token, version, profile, device.
    enum Access { Open, Auth, Full }

    sealed class Ctx
    {
        public required HttpContext Http; public required ServerState St;
        public Student S = null!; public JsonObject B = new(); public byte[]? File; public string? FileName;
        public DateTime Now = DateTime.UtcNow;
        public string R(string k) => Http.GetRouteValue(k)?.ToString() ?? "";
        public string? Str(string k) => B[k] is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
        public bool? Bool(string k) => B[k] is JsonValue v && (v.TryGetValue<bool>(out var b) || bool.TryParse(v.ToString(), out b)) ? b : null;
        public string H(string h) => Http.Request.Headers[h].ToString();
        public int? Version => int.TryParse(H("V"), out var v) ? v : null;
        public string Base => St.BaseUrl;
    }

    static string Iso(DateTime d) => ServerState.Iso(d);
    static DateTime Date(JsonNode? n) => ServerState.Date(n);
    static IResult Ok(string msg) => Results.Json(new { success = msg });
    static IResult Err(int status, string msg, string code = "", object? data = null) =>
        Results.Json(new { error_description = new[] { msg }, code, data = data ?? new { } }, statusCode: status);
    // The named fields of a seed object (all when keys is null), plus the properties of extra.
    static JsonObject Pick(JsonNode src, string? keys, object? extra = null)
    {
        var o = keys == null ? (JsonObject)src.DeepClone() : new JsonObject(keys.Split(' ').Select(k => KeyValuePair.Create(k, src[k]?.DeepClone())));
        if (extra != null) foreach (var (k, v) in JsonSerializer.SerializeToNode(extra)!.AsObject().ToList()) o[k] = v?.DeepClone();
        return o;
    }

    static object Data(Ctx c, IEnumerable<Device>? reg = null, IEnumerable<Device>? active = null, int? block = null, string? link = null)
    {
        static object Short(Device d) => new { id = d.Id, device_name = d.Name, device_id = d.DeviceId, device_type = d.Type, device_os_type = d.OsType };
        return new
        {
            name = c.S.Name, email = c.S.Email, registered_devices = (reg ?? []).Select(Short), active_devices = (active ?? []).Select(Short),
            device_remove_reason_list = c.St.Seed["device_remove_reason_list"], remaining_device_change_request = c.S.RemainingDeviceChanges,
            after_login_block_other_devices_login_for_minutes = block, lorverix_windows_build_download_link = link,
        };
    }

    static string DevType(Ctx c) => c.H("S").ToUpperInvariant() is var s && s.EndsWith('M') ? "M" : s.EndsWith('T') ? "T" : "C";
    static string OsType(Ctx c) => (c.H("S").ToUpperInvariant() + "?")[0] switch { 'W' => "WINDOWS", 'A' => "ANDROID", 'I' => "IOS", 'M' => "MACOS", _ => "OTHER" };
    static Device? FindDevice(Student s, string id) => s.Devices.Find(d => d.DeviceId == id) ?? s.Devices.Find(d => d.Id == id);
    static void Log(Ctx c, Device d, string type) => c.S.DeviceHistory.Add(ServerState.History(d, type, c.Http.Connection.RemoteIpAddress?.ToString() ?? "N/A"));
    static IResult VersionErr(Ctx c, string code, string msg) => Err(412, msg, code, Data(c, link: $"{c.Base}downloads/LantaVia-setup.exe"));

    static IResult? Check(Ctx c)
    {
        if (c.Version is int v && v < c.St.ForcedMinVersion) return VersionErr(c, "V0003", "This version is no longer supported. Please update the app.");
        if (c.Version is int w && w < c.St.MinVersion && c.S.SkippedVersion != w.ToString()) return VersionErr(c, "V0002", "A new version of the app is available.");
        if (c.S.Name.Trim() == "" || c.S.Email.Trim() == "") return Err(412, "Please complete your profile (name and email).", "D0006", Data(c));
        return CheckDevice(c, session: true);
    }

    static IResult? CheckDevice(Ctx c, bool session)
    {
        if (c.H("D").Trim() == "") return Err(400, "The device id (D header) is missing.");
        var dev = c.S.Devices.Find(d => d.DeviceId == c.H("D"));
        if (dev == null) return LimitErr(c) ?? Err(412, "This device is not registered. Please register it.", "D0002", Data(c));
        if (!dev.IsActive) return Err(412, "This device has been disabled. Please contact support.", "D0005", Data(c, reg: [dev]));
        if (dev.Type != DevType(c)) return Err(412, "This device is registered as another device type.", "D0004", Data(c, reg: [dev]));
        if (!session) return null;
        var held = c.S.Devices.Find(d => d.DeviceId == c.S.SessionDevice && d.IsActive);
        if (held != null && held != dev)
            return Err(412, $"Your account is active on '{held.Name}'. Switch to this device to continue.", "S0004",
                Data(c, active: [held], block: (int?)c.St.Seed["block_other_devices_minutes"]));
        c.S.SessionDevice = dev.DeviceId;
        return null;
    }

    static IResult? LimitErr(Ctx c)
    {
        var same = c.S.Devices.Where(d => d.Type == DevType(c)).ToList();
        int limit = (int?)c.St.Seed["device_limits"]?[DevType(c)] ?? 1;
        if (same.Count < limit) return null;
        return c.S.RemainingDeviceChanges > 0
            ? Err(412, $"Only {limit} device(s) of this type allowed. Remove one first.", "D0003", Data(c, reg: same))
            : Err(412, "Device limit reached and no changes left this month. Contact support.", "D0001", Data(c, reg: same));
    }

    static IResult? Enrolled(Ctx c, string id, out JsonObject co)
    {
        co = c.St.Courses.GetValueOrDefault(id)!;
        if (co == null) return Err(404, "Course not found.");
        if (c.S.Courses[id] is not JsonObject en) return Err(403, "This course is locked. Buy it in the store.");
        return Date(en["expires_on"]) < c.Now ? Err(403, "Your access to this course has expired.") : null;
    }
    static bool IsEnrolled(Ctx c, JsonObject co) => c.S.Courses[(string)co["id"]!] != null;

    static readonly Dictionary<string, string> TabTitles = new()
    {
        ["COURSE_CONTENT"] = "Course Content", ["LIVE_CLASS"] = "Live Classes", ["SUBJECTIVE_TEST"] = "Mains Test",
        ["OBJECTIVE_TEST"] = "Prelims Test", ["MAINS_PRACTICE"] = "Mains Practice", ["MCQ_TEST"] = "MCQ Tests",
    };
    static List<string> TabTypes(JsonObject co) => co["tabs"]!.AsArray().Select(t => (string)t!).ToList();
    static IEnumerable<object> Tabs(JsonObject co) => TabTypes(co).Select((t, i) => new { index = i, enabled = true, tab_content_type = t, title = TabTitles.GetValueOrDefault(t, t) });

    static JsonObject Card(Ctx c, JsonObject co)
    {
        var en = c.S.Courses[(string)co["id"]!] as JsonObject;
        return Pick(co, "id title details pricing_model start_date_time expiry_date_time created_on tagline", new
        {
            image_url = $"{c.Base}media/img/{co["id"]}.png", enrolled_on = en?["enrolled_on"]?.ToString() ?? "", expires_on = en?["expires_on"]?.ToString() ?? "",
            percentage_completed = en == null ? 0 : Progress(c, RootIds(co)), is_locked = en == null,
            btn = en == null ? co["btn"] : new JsonObject { ["text"] = "", ["subtitle"] = "", ["link"] = "" },
        });
    }

    static IEnumerable<string> RootIds(JsonObject co) => co["items"]!.AsArray().Select(x => (string)x!["id"]!);
    static IEnumerable<string> Leaves(ServerState st, IEnumerable<string> ids) => ids.SelectMany(id => st.Items[id].Type == "FOLDER" ? Leaves(st, st.Items[id].Children) : [id]);
    static IEnumerable<JsonObject> Mine(Ctx c) => c.St.ActivityLogs.Where(a => (string?)a["student_id"] == c.S.Id);
    // Percent of the leaf items under ids with any recorded activity.
    static double Progress(Ctx c, IEnumerable<string> ids)
    {
        var leaves = Leaves(c.St, ids).ToList();
        var touched = Mine(c).Select(a => a["course_item_id"]?.ToString()).ToHashSet();
        return leaves.Count == 0 ? 0 : Math.Round(100.0 * leaves.Count(touched.Contains) / leaves.Count, 1);
    }

    static object ItemJson(Ctx c, Item it)
    {
        var o = it.Seed; var co = c.St.Courses[it.CourseId];
        var expiry = c.St.ItemExpiry(c.S, it) ?? Date(co["expiry_date_time"]);
        var chunks = it.Type == "VIDEO" ? c.St.Chunks[(string)o["video_id"]!] : new();
        var acts = Mine(c).Where(a => a["course_item_id"]?.ToString() == it.Id).ToList();
        var files = (o["files"]?.AsArray() ?? []).Select(f => (string)f!["id"]!).ToList();
        var contentId = o["video_id"]?.ToString() ?? it.Id;
        return new
        {
            id = it.Id, course_id = it.CourseId, folder_name = it.Name, item_type = it.Type, item_content_id = contentId,
            is_active = true, is_published = true, start_date = co["start_date_time"], is_demo_content = (bool?)o["demo"] ?? false,
            is_downloaded = false, is_download_paused = false, is_partial_downloaded = false, created_on = co["created_on"],
            last_accessed = acts.Select(a => a["activity_datetime"]?.ToString()).LastOrDefault() ?? "", published_on = co["start_date_time"],
            percentage_completed = Progress(c, [it.Id]), watch_duration_in_seconds = 0, child_item_count = it.Children.Count, opens_count = acts.Count,
            expiry_date = Iso(expiry), has_expired = expiry < c.Now, expiry_extend_request_allowed = (bool?)o["expiry_extend_request_allowed"] ?? false,
            data = new
            {
                id = contentId, title = it.Name, size = chunks.Sum(x => x.Data.Length) + files.Sum(f => c.St.Pdfs[f].Length),
                download_thread_count = 2, total_chunks_count = chunks.Count,
                files = (o["files"]?.AsArray() ?? []).Select(f => Pick(f!, "id filename", new
                {
                    file_url = $"{c.Base}files/sm/{f!["id"]}.pdf", alternate_file_url_list = new[] { $"https://127.0.0.1:1/files/sm/{f["id"]}.pdf" },
                })),
                wm_data = it.Type == "STUDY_MATERIAL" ? c.St.Seed["wm_data"] : null,
                slug = Regex.Replace(it.Name.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-'),
                is_live_class_expired = it.Type == "LIVE_CLASS" ? expiry < c.Now : (bool?)null, start_date_time = o["start"] ?? co["start_date_time"], expiry_date_time = Iso(expiry),
            },
        };
    }

    static IEnumerable<JsonObject> LiveClasses(Ctx c, string? course, bool currentOnly = false) =>
        c.St.Courses.Values.Where(co => IsEnrolled(c, co) && (course == null || (string)co["id"]! == course))
            .SelectMany(co => (co["live_classes"]?.AsArray() ?? []).Select(l => Pick(l!, null, new { course_id = co["id"], is_live_class_expired = Date(l!["expiry_date_time"]) < c.Now })))
            .Where(l => !currentOnly || !(bool)l["is_live_class_expired"]!).OrderBy(l => Date(l["start_date_time"]));

    static (int Questions, int Submissions) Remaining(Ctx c, string course, JsonObject? mp)
    {
        var today = c.St.Submissions.Where(x => x.StudentId == c.S.Id && x.CourseId == course && x.Created.Date == c.Now.Date).ToList();
        return (Math.Max(0, ((int?)mp?["max_no_of_question"] ?? 0) - today.Sum(x => x.Questions)), Math.Max(0, ((int?)mp?["max_submission_per_day"] ?? 0) - today.Count));
    }

    static bool ExtAllowed(Ctx c, Item it) => (bool?)c.St.Courses[it.CourseId]["expiry_extend_request_allowed"] == true && (bool?)it.Seed["expiry_extend_request_allowed"] == true;

    static IResult Metadata(Ctx c)
    {
        if (Enrolled(c, c.Str("course_id") ?? "", out _) is { } e) return e;
        if (!c.St.Items.TryGetValue(c.Str("course_item_id") ?? "", out var it) || it.CourseId != c.Str("course_id") || it.Seed["video_id"]?.ToString() != c.Str("video_id"))
            return Err(404, "Video not found in this course.");
        if (c.St.ItemExpiry(c.S, it) < c.Now) return Err(403, "Your access to this video has expired.");
        var vid = c.Str("video_id")!;
        var hds = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        c.St.Hds[hds] = vid;
        var chunks = c.St.Chunks[vid];
        var alternates = c.St.Seed["personal_info"]!["burl_config"]!["alternate_burl_list"]!.AsArray().Select(x => (string)x!).Where(x => x != c.St.Host);
        var json = JsonSerializer.Serialize(new { metadata = chunks.Select(x => x.Path), burl = c.St.Host, hds, alternate_burl_list = alternates, all_encrypted_chunk_hash = chunks.Select(x => x.Hash) });
        try { var (m, iv, spk) = VideoCrypto.Encrypt(c.Str("p") ?? "", json); return Results.Json(new { metadata = m, iv, spk }); }
        catch (Exception ex) when (ex is ArgumentException or FormatException or CryptographicException) { return Err(400, "The public key p is not valid."); }
    }

    static string NewSlot(Ctx c, string kind, string? logId)
    {
        var slot = $"{kind}/{c.S.Id}-{Guid.NewGuid():N}.zip";
        c.St.Uploads[slot] = new Upload { Slot = slot, Kind = kind, StudentId = c.S.Id, LogId = logId };
        return $"{c.Base}uploads/{slot}";
    }

    static IResult Record(Ctx c, List<JsonObject> into, string msg)
    {
        c.B["student_id"] = c.S.Id; c.B["received_at"] = Iso(c.Now);
        into.Add(c.B);
        return Ok(msg);
    }

    public static void Map(WebApplication app, Func<ServerState> state)
    {
        if (Environment.GetEnvironmentVariable("LANTAVIA_SERVER_LOG") == "1")
            app.Use(async (hc, next) => { await next(); Console.WriteLine($"[server] {hc.Request.Method} {hc.Request.Path}{hc.Request.QueryString} -> {hc.Response.StatusCode}"); });

        void On(string method, string pattern, Access access, Func<Ctx, IResult> handler) =>
            app.MapMethods("/api/" + pattern, [method], async (HttpContext hc) =>
            {
                var c = new Ctx { Http = hc, St = state() };
                if (hc.Request.HasFormContentType)
                {
                    var f = (await hc.Request.ReadFormAsync()).Files.GetFile("file");
                    if (f != null) { var ms = new MemoryStream(); await f.CopyToAsync(ms); (c.File, c.FileName) = (ms.ToArray(), f.FileName); }
                }
                else if (await new StreamReader(hc.Request.Body).ReadToEndAsync() is var text && text.Trim() != "")
                {
                    try { c.B = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? throw new JsonException(); }
                    catch (JsonException) { return Err(400, "The request body is not a JSON object."); }
                }
                await c.St.Gate.WaitAsync();
                try
                {
                    if (access != Access.Open)
                    {
                        c.S = c.St.ByToken(Bearer(hc))!;
                        if (c.S == null) return Err(401, "Your session has expired. Please sign in again.");
                        if (access == Access.Full && Check(c) is { } e) return e;
                    }
                    return handler(c);
                }
                finally { c.St.Gate.Release(); }
            });

        // ---- sign-in and account (secure) ----
        On("POST", "otp-login/", Access.Open, c =>
        {
            var phone = c.Str("username")?.Trim() ?? "";
            if (!Regex.IsMatch(phone, @"^\d{10}$")) return Err(400, "Enter a valid 10-digit mobile number.");
            if (c.Str("user_type") is { } t && t != "S") return Err(400, "Only students can sign in here.");
            var s = c.St.StudentByPhone(phone);
            if (s == null) return Err(404, $"No student account is registered with {phone}.");
            if ((bool?)(s.Info["is_manually_blocked"] ?? c.St.Seed["personal_info"]!["is_manually_blocked"]) == true) return Err(403, "Your account is blocked. Contact support.");
            // The code is printed to the server console and is never sent to the phone.
            Console.WriteLine($"OTP for {phone}: {c.St.MakeOtp(phone)}");
            return Ok("OTP Generated");
        });
        On("POST", "otp-verify/", Access.Open, c =>
        {
            var phone = c.Str("username")?.Trim() ?? "";
            var s = c.St.StudentByPhone(phone);
            if (s == null) return Err(404, $"No student account is registered with {phone}.");
            if (!c.St.Otps.TryGetValue(phone, out var otp) || otp.Expires < c.Now) return Err(400, "The OTP has expired. Request a new one.");
            if (otp.Code != c.Str("otp")?.Trim())
            {
                if (++otp.Attempts >= 5) c.St.Otps.Remove(phone);
                return Err(400, "Invalid OTP.");
            }
            c.St.Otps.Remove(phone);
            return Results.Json(new { access_token = c.St.IssueToken(s) });
        });
        On("GET", "personal-info/", Access.Auth, c => Results.Json(new
        {
            personal_info = Pick(Pick(c.St.Seed["personal_info"]!, null, c.S.Info), null, new
            {
                id = c.S.Id, sid = c.S.Sid, username = c.S.Mobile, mobile = c.S.Mobile, name = c.S.Name, email = c.S.Email, ck = c.S.Ck,
                wm_qr_img_url = $"{c.Base}media/wm/qr/{c.S.Sid}.png", wm_br_img_url = $"{c.Base}media/wm/br/{c.S.Sid}.png",
            }),
        }));
        On("POST", "edit-personal-info/", Access.Auth, c =>
        {
            var name = c.Str("name")?.Trim() ?? ""; var email = c.Str("email")?.Trim() ?? "";
            if (name.Length < 2) return Err(400, "Please enter your full name.");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Err(400, "Please enter a valid email address.");
            (c.S.Name, c.S.Email) = (name, email);
            return Ok("Profile updated");
        });
        On("POST", "logout/", Access.Auth, c =>
        {
            c.St.Revoked.Add(Bearer(c.Http));
            if (c.S.SessionDevice == c.H("D")) c.S.SessionDevice = null;
            return Ok("Logged out");
        });
        On("POST", "skip-upgrade/", Access.Auth, c =>
        {
            if (c.Version is int v && v < c.St.ForcedMinVersion) return VersionErr(c, "V0003", "This version can no longer be skipped. Please update.");
            c.S.SkippedVersion = c.Version?.ToString();
            return Ok("This version will not be flagged again");
        });

        // ---- devices ----
        On("GET", "devices/", Access.Auth, c => Results.Json(new
        {
            devices = c.S.Devices.Select(d => new
            {
                is_registered = d.IsRegistered, id = d.Id, user_id = c.S.Id, user_agent = d.UserAgent, device_name = d.Name, device_id = d.DeviceId,
                device_os_type = d.OsType, device_type = d.Type, comment = d.Comment, is_active = d.IsActive, created_on = Iso(d.Created), updated_on = Iso(d.Updated),
            }),
            device_request_history = Enumerable.Reverse(c.S.DeviceHistory), supported_devices = new[] { "C", "M", "T" },
            device_remove_reason_list = c.St.Seed["device_remove_reason_list"],
            max_device_change_request = (int)c.St.Seed["max_device_change_request"]!, remaining_device_change_request = c.S.RemainingDeviceChanges,
        }));
        On("POST", "devices/register/", Access.Auth, c =>
        {
            var id = c.Str("device_id")?.Trim() ?? ""; var name = c.Str("device_name")?.Trim() ?? "";
            if (id == "") return Err(400, "The device id is missing.");
            if (name.Length < 3) return Err(400, "The device name needs 3 or more characters.");
            if (c.S.Devices.Any(d => d.DeviceId == id)) return Err(400, "This device is already registered.");
            if (LimitErr(c) is { } e) return e;
            var dev = new Device { Id = c.St.NewId("dev"), DeviceId = id, Name = name, Type = DevType(c), OsType = OsType(c), UserAgent = c.H("User-Agent") };
            c.S.Devices.Add(dev); Log(c, dev, "REGISTER");
            if (!c.S.Devices.Any(d => d.DeviceId == c.S.SessionDevice && d.IsActive)) c.S.SessionDevice = id;
            return Ok("Device registered successfully");
        });
        On("POST", "devices/remove/", Access.Auth, c =>
        {
            var dev = FindDevice(c.S, c.Str("device_id") ?? "");
            if (dev == null) return Err(404, "No such registered device.");
            var reason = c.Str("reason")?.Trim() ?? "";
            if (reason == "") return Err(400, "Choose a reason for removing the device.");
            if (c.S.RemainingDeviceChanges <= 0) return Err(400, "No device changes left this month. Contact support.");
            c.S.Devices.Remove(dev); c.S.RemainingDeviceChanges--; dev.Comment = reason; Log(c, dev, "REMOVE");
            if (c.S.SessionDevice == dev.DeviceId) c.S.SessionDevice = null;
            return Ok("Device removed");
        });
        On("POST", "devices/switch/", Access.Auth, c =>
        {
            if (CheckDevice(c, session: false) is { } e) return e;
            var me = c.S.Devices.Find(d => d.DeviceId == c.H("D"))!;
            if (c.S.SessionDevice == null || c.S.SessionDevice == me.DeviceId) { c.S.SessionDevice = me.DeviceId; return Ok("This device is already active"); }
            if (c.Str("device_id") != c.S.SessionDevice) return Err(400, "That device does not hold your session.");
            c.S.SessionDevice = me.DeviceId; Log(c, me, "SWITCH");
            return Ok("Switched to this device");
        });
        On("POST", "devices/modify/", Access.Auth, c =>
        {
            var dev = FindDevice(c.S, c.Str("device_id") ?? "");
            if (dev == null) return Err(404, "No such registered device.");
            bool? active = c.Bool("is_active"), registered = c.Bool("is_registered");
            if (active == null && registered == null) return Err(400, "Send is_active or is_registered.");
            if (active is bool a && a != dev.IsActive) { dev.IsActive = a; Log(c, dev, a ? "ENABLE" : "DISABLE"); if (!a && c.S.SessionDevice == dev.DeviceId) c.S.SessionDevice = null; }
            if (registered is bool r && r != dev.IsRegistered) { dev.IsRegistered = r; Log(c, dev, r ? "MONITOR" : "UNMONITOR"); }
            dev.Updated = c.Now;
            return Ok("Device updated");
        });

        // ---- home (msecure) ----
        IEnumerable<JsonObject> Announcements(Ctx c) => c.St.Seed["announcements"]!.AsArray().Cast<JsonObject>()
            .Where(a => Date(a["start_date"]) <= c.Now && c.Now <= Date(a["expiry_date"])).OrderByDescending(a => Date(a["published_on"]));
        On("GET", "student/dashboard/", Access.Full, c => Results.Json(new
        {
            dashboard_data = new
            {
                your_courses = c.St.Courses.Values.Where(co => IsEnrolled(c, co)).Select(co => Card(c, co)),
                popular_courses = c.St.Courses.Values.Where(co => !IsEnrolled(c, co)).Select(co => Card(c, co)),
                announcements = Announcements(c),
            },
        }));
        On("GET", "announcements/", Access.Full, c => Results.Json(new { announcements = Announcements(c) }));
        On("GET", "notifications/", Access.Full, c => Results.Json(new
        {
            notifications = c.St.Seed["notifications"]!.AsArray().Where(n => !c.S.DismissedNotifications.Contains((string)n!["id"]!))
                .Select(n => Pick(n!, null, new { is_read = (bool?)n!["is_read"] == true })),
        }));
        On("POST", "notifications/{id}/dismiss/", Access.Full, c =>
        {
            var id = c.R("id");
            if (!c.St.Seed["notifications"]!.AsArray().Any(n => (string?)n!["id"] == id) || !c.S.DismissedNotifications.Add(id)) return Err(404, "Notification not found.");
            return Ok("Notification dismissed");
        });
        On("GET", "external-auth/", Access.Full, c =>
        {
            // The app URL-safe-Base64-decodes `at`, removes every occurrence of personal_info.id and
            // reverses the rest; so the (hex) token is reversed and the id put in (ids hold non-hex letters).
            var rev = new string(c.St.IssueToken(c.S).Reverse().ToArray());
            var at = Convert.ToBase64String(Encoding.UTF8.GetBytes(c.S.Id + rev[..10] + c.S.Id + rev[10..] + c.S.Id)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Results.Json(new { at, mains_test_series_list_url = $"{c.Base}web/mains-test-series/", prelims_test_series_list_url = $"{c.Base}web/prelims-test-series/", login_web_url = $"{c.Base}web/login/" });
        });

        // ---- courses (media-api) and live classes (api.portal) ----
        On("GET", "courses/", Access.Full, c => Results.Json(new { course_list = c.St.Courses.Values.Select(co => Card(c, co)), live_class_list = LiveClasses(c, null, currentOnly: true) }));
        On("GET", "live-classes/", Access.Full, c =>
        {
            var course = c.Http.Request.Query["course_id"].ToString();
            if (course != "" && Enrolled(c, course, out _) is { } e) return e;
            return Results.Json(new { live_class_list = LiveClasses(c, course == "" ? null : course) });
        });
        On("GET", "courses/{c}/mcq-test/", Access.Full, c => Enrolled(c, c.R("c"), out var co) ?? Results.Json(new
        {
            mcq_test_list = (co["mcq_tests"]?.AsArray() ?? []).Select(t => Pick(t!, null, new
            {
                status = Date(t!["publish_date_time"]) > c.Now ? "UPCOMING" : Date(t["expiry_date_time"]) < c.Now ? "EXPIRED" : "LIVE",
            })),
        }));
        On("GET", "courses/{c}/mains-practice/", Access.Full, c =>
        {
            if (Enrolled(c, c.R("c"), out var co) is { } e) return e;
            var mp = co["mains_practice"] as JsonObject; var tabs = TabTypes(co);
            var (q, s) = Remaining(c, c.R("c"), mp);
            return Results.Json(new
            {
                course = Pick(co, "id title details pricing_model tagline", new
                {
                    course_content = tabs.Contains("COURSE_CONTENT"), live_class = tabs.Contains("LIVE_CLASS"), subjective_test = tabs.Contains("SUBJECTIVE_TEST"),
                    mcq_test = tabs.Contains("MCQ_TEST"), mains_practice = mp != null, course_tab_order = tabs, tab_list = Tabs(co),
                    mains_practice_max_no_of_question = mp?["max_no_of_question"], mains_practice_max_submission_per_day = mp?["max_submission_per_day"],
                    mains_practice_answer_file_size_limit_in_mb = mp?["file_size_limit_in_mb"], mains_practice_answer_file_page_count_limit = mp?["page_count_limit"],
                    subject_list = mp?["subject_list"] ?? new JsonArray(),
                    submission_list = c.St.Submissions.Where(x => x.StudentId == c.S.Id && x.CourseId == c.R("c")).OrderByDescending(x => x.Created)
                        .Select(x => new { id = x.Id, subject_name = x.SubjectName, file_url = $"{c.Base}files/answers/{x.FileId}.pdf", created_on = Iso(x.Created), no_of_questions = x.Questions }),
                }),
                mains_practice_remaining_no_of_question = q, mains_practice_remaining_submission_per_day = s,
            });
        });
        On("GET", "courses/{c}/{**rest}", Access.Full, c =>
        {
            if (Enrolled(c, c.R("c"), out var co) is { } e) return e;
            var segs = c.R("rest").Split('/', StringSplitOptions.RemoveEmptyEntries);
            Item? folder = null;
            if (segs.Length > 0 && (!c.St.Items.TryGetValue(segs[^1], out folder) || folder.CourseId != c.R("c") || folder.Type != "FOLDER"))
                return Err(404, "Folder not found in this course.");
            var crumbs = new List<object>();
            for (var f = folder; f != null; f = f.Parent == null ? null : c.St.Items[f.Parent]) crumbs.Insert(0, new { id = f.Id, folder_name = f.Name, item_type = f.Type });
            return Results.Json(new
            {
                course = Pick(co, "id title details pricing_model start_date_time expiry_date_time created_on expiry_extend_request_allowed", new { tab_list = Tabs(co) }),
                course_item = new { item_list = (folder?.Children ?? RootIds(co)).Select(id => ItemJson(c, c.St.Items[id])) },
                breadcrumb_list = crumbs,
            });
        });
        On("GET", "videos/{id}/expiry-extend-request-detail/", Access.Full, c =>
        {
            if (!c.St.Items.TryGetValue(c.R("id"), out var it)) return Err(404, "Item not found.");
            if (Enrolled(c, it.CourseId, out _) is { } e) return e;
            int max = (int)c.St.Seed["max_expiry_extend_request_count"]!, used = c.S.ExtensionsUsed.GetValueOrDefault(it.Id);
            var r = c.S.Extensions.GetValueOrDefault(it.Id);
            return Results.Json(new
            {
                expiry_extend_request_detail = new
                {
                    has_expired = c.St.ItemExpiry(c.S, it) < c.Now, expiry_extend_request_allowed = ExtAllowed(c, it), has_expiry_extend_request_exhausted = used >= max,
                    max_expiry_extend_request_count = max, remaining_expiry_extend_request_count = max - used,
                    expiry_extend_request = r == null ? null : new
                    {
                        status = r.Status, title = r.Title, created_on = Iso(r.Created), updated_on = Iso(r.Updated),
                        message = r.ExtendedTo is { } t ? $"Access extended until {t:yyyy-MM-dd}." : "Your request is being reviewed.",
                    },
                },
            });
        });
        On("POST", "course-item/{id}/expiry-extend/", Access.Full, c =>
        {
            if (!c.St.Items.TryGetValue(c.R("id"), out var it)) return Err(404, "Item not found.");
            if (Enrolled(c, it.CourseId, out _) is { } e) return e;
            int max = (int)c.St.Seed["max_expiry_extend_request_count"]!, used = c.S.ExtensionsUsed.GetValueOrDefault(it.Id);
            var reason = c.Str("reason")?.Trim() ?? "";
            if (reason == "") return Err(400, "A reason is required.");
            if (!ExtAllowed(c, it)) return Err(400, "Access extension is not available for this item.");
            if (!(c.St.ItemExpiry(c.S, it) < c.Now)) return Err(400, "This item has not expired.");
            if (c.S.Extensions.GetValueOrDefault(it.Id)?.Status == "REQUESTED") return Err(400, "A request is already under review.");
            if (used >= max) return Err(400, $"You have used all {max} extension requests for this item.");
            c.S.Extensions[it.Id] = new ExtensionRequest { Reason = reason, Title = $"Access extension for {it.Name}", Created = c.Now, Updated = c.Now };
            c.S.ExtensionsUsed[it.Id] = used + 1;
            return Results.Json(new { success = true, message = "Your request has been sent for review." });
        });
        On("POST", "generate-download-metadata/", Access.Full, Metadata);
        On("POST", "generate-video-metadata/", Access.Full, Metadata);
        On("POST", "generate-presigned-url/", Access.Full, c =>
        {
            if (Enrolled(c, c.Str("course_id") ?? "", out var co) is { } e) return e;
            var file = Leaves(c.St, RootIds(co)).SelectMany(id => c.St.Items[id].Seed["files"]?.AsArray() ?? []).FirstOrDefault(f => (string?)f!["filename"] == c.Str("file_name"));
            return file == null ? Err(404, "File not found in this course.") : Results.Json(new { url = $"{c.Base}files/sm/{file["id"]}.pdf" });
        });

        // ---- mains practice answer sheets ----
        On("POST", "mains-practice/upload-file/", Access.Full, c =>
        {
            if (c.File == null || c.File.Length == 0) return Err(400, "Attach the answer sheet as a PDF.");
            var limit = (double)c.St.Seed["answer_upload_limit_mb"]!;
            if (c.File.Length > limit * 1024 * 1024) return Err(400, $"The file is larger than {limit} MB.");
            if (!c.File.AsSpan().StartsWith("%PDF"u8)) return Err(400, "Only PDF files can be uploaded.");
            var af = new AnswerFile
            {
                Id = Guid.NewGuid().ToString("N"), StudentId = c.S.Id, FileName = c.FileName ?? "answer.pdf", Data = c.File,
                Pages = Regex.Matches(Encoding.Latin1.GetString(c.File), @"/Type\s*/Page(?![a-zA-Z])").Count,
            };
            c.St.AnswerFiles[af.Id] = af;
            return Results.Json(new { file_id = af.Id, file_url = $"{c.Base}files/answers/{af.Id}.pdf", message = "File uploaded successfully" });
        });
        On("POST", "mains-practice/delete-uploaded-file/", Access.Full, c =>
        {
            if (!c.St.AnswerFiles.TryGetValue(c.Str("file_id") ?? "", out var af) || af.StudentId != c.S.Id) return Err(404, "File not found.");
            if (af.Submitted) return Err(400, "A submitted answer sheet cannot be deleted.");
            c.St.AnswerFiles.Remove(af.Id);
            return Ok("File deleted");
        });
        On("POST", "mains-practice/submit-answer/{c}/", Access.Full, c =>
        {
            if (Enrolled(c, c.R("c"), out var co) is { } e) return e;
            if (co["mains_practice"] is not JsonObject mp) return Err(400, "Mains practice is not available for this course.");
            var subject = mp["subject_list"]!.AsArray().FirstOrDefault(x => (string?)x!["id"] == c.Str("subject_id"));
            if (subject == null) return Err(400, "Please select a subject.");
            if (!c.St.AnswerFiles.TryGetValue(c.Str("file_id") ?? "", out var af) || af.StudentId != c.S.Id || af.Submitted) return Err(400, "Upload your answer sheet first.");
            if (!int.TryParse(c.Str("no_of_questions"), out var n) || n < 1) return Err(400, "Enter the number of questions answered.");
            var (q, s) = Remaining(c, c.R("c"), mp);
            if (s <= 0) return Err(400, $"You can submit {mp["max_submission_per_day"]} answer sheets a day. Please try tomorrow.");
            if (n > q) return Err(400, $"You can submit {q} more questions today.");
            if (af.Data.Length > (double)mp["file_size_limit_in_mb"]! * 1024 * 1024) return Err(400, $"The answer sheet must be at most {mp["file_size_limit_in_mb"]} MB.");
            if (af.Pages > (int)mp["page_count_limit"]!) return Err(400, $"The answer sheet must have at most {mp["page_count_limit"]} pages.");
            af.Submitted = true;
            c.St.Submissions.Add(new Submission { Id = c.St.NewId("sub"), StudentId = c.S.Id, CourseId = c.R("c"), SubjectId = (string)subject["id"]!, SubjectName = (string)subject["name"]!, FileId = af.Id, Questions = n });
            return Ok("Answer sheet submitted");
        });

        // ---- logs (api) ----
        On("POST", "log-activity/", Access.Auth, c => c.Str("activity_type") is null or "" ? Err(400, "activity_type is required.") : Record(c, c.St.ActivityLogs, "Activity recorded"));
        On("POST", "record-error/", Access.Auth, c => Record(c, c.St.ErrorLogs, "Error recorded"));
        On("POST", "devices/ad/", Access.Auth, c => Record(c, c.St.AnomalyReports, "Report received"));
        On("POST", "generate-log-presigned-url/", Access.Auth, c => Results.Json(new { url = NewSlot(c, "logs", null) }));
        List<JsonObject>? UserLog(Ctx c, string id) => c.St.UserLogs.TryGetValue(id, out var l) && (string?)l[0]["student_id"] == c.S.Id ? l : null;
        On("POST", "user-log/", Access.Auth, c =>
        {
            var id = c.Str("userLogDetailId") ?? "";
            if (id == "" || c.B["userLogStatus"] == null) return Err(400, "userLogDetailId and userLogStatus are required.");
            if (c.St.UserLogs.ContainsKey(id) && UserLog(c, id) == null) return Err(403, "That log belongs to another user.");
            return Record(c, UserLog(c, id) ?? (c.St.UserLogs[id] = new()), "User log saved");
        });
        On("PUT", "user-log/{id}/", Access.Auth, c => UserLog(c, c.R("id")) is { } l ? Record(c, l, "User log updated") : Err(404, "User log not found."));
        On("POST", "user-log/{id}/upload-url/", Access.Auth, c =>
        {
            var id = c.R("id");
            if (UserLog(c, id) == null) return Err(404, "User log not found.");
            var url = NewSlot(c, "user-logs", id);
            return Results.Json(new { url, clientPrimaryKeyFileName = $"{id}-primary.json", clientSecondaryKeyFileName = $"{id}-secondary.json", clientPreSignedZipFileUrl = url });
        });
        app.Map("/api/{**rest}", (HttpContext hc) => Err(404, $"No such endpoint: {hc.Request.Method} {hc.Request.Path}"));

        // ---- upload targets, files, mirrors ----
        app.MapPut("/uploads/{**slot}", async (HttpContext hc, string slot) =>
        {
            if (!state().Uploads.TryGetValue(slot, out var u)) return Results.NotFound();
            var ms = new MemoryStream(); await hc.Request.Body.CopyToAsync(ms);
            (u.Data, u.ContentType, u.UploadedAt) = (ms.ToArray(), hc.Request.ContentType, DateTime.UtcNow);
            return Results.Ok();
        });
        app.MapGet("/uploads/{**slot}", (string slot) => state().Uploads.TryGetValue(slot, out var u) && u.Data != null ? Results.File(u.Data, u.ContentType ?? "application/octet-stream") : Results.NotFound());
        app.MapGet("/files/sm/{id}.pdf", (string id) => state().Pdfs.TryGetValue(id, out var pdf) ? Results.File(pdf, "application/pdf", enableRangeProcessing: true) : Results.NotFound());
        app.MapGet("/files/answers/{id}.pdf", (string id) => state().AnswerFiles.TryGetValue(id, out var f) ? Results.File(f.Data, "application/pdf", enableRangeProcessing: true) : Results.NotFound());
        app.MapGet("/media/wm/{kind}/{sid}.png", (string kind, string sid) =>
            kind is "qr" or "br" ? Results.File(kind == "qr" ? Blobs.Png("qr" + sid, 16, 16, 4) : Blobs.Png("br" + sid, 24, 6, 4), "image/png") : Results.NotFound());
        app.MapGet("/media/img/{id}.png", (string id) => Results.File(Blobs.Png(id, 16, 10, 8), "image/png"));
        app.MapGet("/mirror/speedtest.bin", () => Results.File(state().MirrorTestFile, "application/octet-stream", enableRangeProcessing: true));
        app.MapGet("/{video}/{chunk}", async (HttpContext hc, string video, string chunk) =>
        {
            if (!state().Chunks.TryGetValue(video, out var list)) return WebPage(hc, state());
            var ch = list.Find(x => x.Path == $"/{video}/{chunk}");
            if (ch.Data == null) return Results.NotFound();
            if (state().BeforeChunk is { } hold) await hold(ch.Path);
            return state().Hds.TryGetValue(hc.Request.Headers["hds"].ToString(), out var v) && v == video
                ? Results.File(ch.Data, "application/octet-stream", enableRangeProcessing: true) : Results.StatusCode(403);
        });
        app.MapFallback((HttpContext hc) => WebPage(hc, state()));
    }

    static string Bearer(HttpContext hc) => hc.Request.Headers.Authorization.ToString() is var a && a.StartsWith("Bearer ") ? a[7..].Trim() : "";

    // Web pages the app opens (login, store, chat, tests, support, FAQ, downloads).
    static IResult WebPage(HttpContext hc, ServerState st)
    {
        st.Gate.Wait();
        try
        {
            var s = st.ByToken(Bearer(hc));
            var text = System.Net.WebUtility.HtmlEncode($"{hc.Request.Path}: {(s == null ? "not signed in" : $"signed in as {s.Name} ({s.Mobile})")}");
            return Results.Content($"<!doctype html><html><head><title>LantaVia web</title></head><body><h1>LantaVia stand-in web page</h1><p>{text}</p></body></html>", "text/html");
        }
        finally { st.Gate.Release(); }
    }
}
