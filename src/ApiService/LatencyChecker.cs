/*
 * Tests a list of download mirrors and stores the one to use. LogBestVideoUrlAsync detects the
 * network type once. It then fetches the first megabyte of every URL at the same time through
 * TestAndLogMirrorAsync and MeasureLatencyAndDownloadSpeedAsync, ranks the successful results by
 * throughput, and applies a latency rule when the last URL wins. The chosen mirror is saved as a
 * MirrorTestInfo in the user info container. Every step appends to one static text buffer, which
 * can be sent to a server callback or read with GetLogText, and the remaining public methods read,
 * age-check or delete the stored result through the same container.
 */
using System.Diagnostics;
using System.Management;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text.Json;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Utils;

namespace LantaVia.ApiService;

public class LatencyChecker
{
    private ServerLogger serverLogger;
    /// <summary>
    /// Static, so every LatencyChecker shares this buffer; each LogBestVideoUrlAsync run clears it
    /// first, and GetLogText returns whatever the latest run of any instance wrote.
    /// </summary>
    private static readonly List<string> _logBuffer = new();
    /// <summary>
    /// Each instance has its own client; its Timeout is set once, as HttpClient allows no change
    /// after its first request.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

    private readonly IUserInfoContainer _userInfoContainer;

    public LatencyChecker(IUserInfoContainer userInfoContainer, ServerLogger serverLogger)
    {
        _userInfoContainer = userInfoContainer;
        this.serverLogger = serverLogger;
    }

    public async Task LogBestVideoUrlAsync(
        List<string> videoUrls,
        bool logToServer,
        int minLatencyMs,
        Func<string, string, string, Task>? serverLogger = null)
    {
        // Clearing before the empty-list check means an empty or null list still resets the log,
        // leaving only the opening and no-URLs lines.
        _logBuffer.Clear();
        _log("\n🎬✨ Let the Great Mirror Showdown begin!\n");

        if (videoUrls == null || !videoUrls.Any())
        {
            _log("🤷‍♂ No URLs? I can't test what doesn't exist.\n");
            return;
        }

        // Detect network type once (not per URL)
        var networkType = await GetNetworkTypeAsync();
        _log($"📡 Network Type Detected: {networkType}\n");

        // Taken after network detection, so TotalTestDuration excludes detection but includes the
        // mirror tests and the 500 ms pause below.
        var testStartTime = DateTime.UtcNow;
        // All mirrors are tested concurrently, so log lines from different mirrors land in the
        // buffer in the order their awaits resume, while the results array keeps list order with
        // null for each failed mirror.
        var results = await Task.WhenAll(videoUrls.Select(url => TestAndLogMirrorAsync(url)));

        var validResults = results.Where(r => r != null).ToList();

        if (!validResults.Any())
        {
            _log("😵‍💫 All mirrors failed. Time to panic... or maybe try again later.\n");
            return;
        }

        // Keyed by URL, so a URL listed twice keeps only the last result in this map; speed is
        // stored as a two-decimal string, e.g. 512.3456 becomes "512.35".
        var mirrorJsonLog = new Dictionary<string, object>();
        foreach (var r in validResults)
        {
            if (r != null)
            {
                mirrorJsonLog[r.Url] = new
                {
                    latency = r.Latency,
                    duration = r.Duration,
                    bytes = r.Bytes,
                    speed = r.Speed.ToString("F2")
                };
            }
        }

        // Highest KB/s first; the stored TestedUrls keep this order.
        validResults = [.. validResults.OrderByDescending(r => r?.Speed)];
        // Compared as strings; if the last URL failed it never matches best, and the ranking
        // stands as it is.
        string lastUrl = videoUrls.Last();
        var best = validResults.First();

        // Check if last mirror is fastest but has high latency
        if (best != null && best.Url == lastUrl && validResults.Count > 1)
        {
            // With more than one result this is the fastest result for another URL; the fallback
            // to best applies only when every result has the last URL, as when that URL was listed
            // more than once.
            var secondBest = validResults.FirstOrDefault(r => r?.Url != lastUrl) ?? best;
            var lastMirror = validResults.FirstOrDefault(r => r?.Url == lastUrl) ?? best;

            _log("🧐 Fastest is the last mirror. Evaluating latency preference...\n");
            _log($"   ⏱ Second Best Latency: {secondBest.Latency} ms");
            _log($"   ⏱ Last Mirror Latency: {lastMirror.Latency} ms");
            _log($"   ⚙ Latency Threshold: {minLatencyMs} ms");

            // The last mirror keeps the win only when it answers within the threshold and the
            // runner-up does not; e.g. threshold 200 ms, runner-up 350 ms and last 120 ms keeps
            // the last, while a runner-up at 150 ms or a last at 250 ms switches to the slower
            // runner-up.
            if (secondBest.Latency > minLatencyMs && lastMirror.Latency <= minLatencyMs)
            {
                _log("⚡ Latency is better for the last mirror. Choosing it instead.\n");
                best = lastMirror;
            }
            else
            {
                _log("🚫 Preferring second best due to high latency on last.\n");
                best = secondBest;
            }
        }

        _log("🏆 Drumroll please... 🥁");
        await Task.Delay(500);
        _log("🎯 The Fastest Mirror is:\n");
        // best is non-null here because validResults is non-empty and holds no nulls.
        _log($"   🔗 URL: {best!.Url}");
        _log($"   🚀 Latency: {best.Latency} ms");
        _log($"   ⏱ Total Time: {best.Duration} ms");
        _log($"   ⚡ Speed: {best.Speed:F2} KB/s");
        _log($"   📊 Bytes: {best.Bytes}");
        _log("   👑 Crowned Champion of the Internet Arena!\n");
        _log($"🚨 USE THIS URL FOR DOWNLOAD: {best.Url}\n");

        // Save to storage
        var mirrorTestInfo = new MirrorTestInfo
        {
            BestUrl = best!.Url,
            BestLatency = best.Latency,
            BestSpeed = best.Speed,
            NetworkType = networkType,
            TestedUrls = validResults,
            TestTimestamp = testStartTime,
            TotalTestDuration = (int)(DateTime.UtcNow - testStartTime).TotalMilliseconds
        };

        // Replaces the stored test info that GetBestUrl, GetLastMirrorTest and IsTestDataFresh
        // read back.
        _userInfoContainer.updateMirrorTestInfo(mirrorTestInfo);

        // Optionally log to server
        if (logToServer && serverLogger != null)
        {
            // The serverLogger here is the delegate parameter, which hides the field of the same
            // name, so nothing is sent unless logToServer is true and a delegate is passed; it
            // gets the joined log, the indented per-mirror JSON and a fixed tag.
            var formattedLog = string.Join("\n", _logBuffer);
            var mirrorsJson = JsonSerializer.Serialize(mirrorJsonLog, new JsonSerializerOptions { WriteIndented = true });
            await serverLogger(formattedLog, mirrorsJson, "URL_INSPECTION_WIN");
        }
    }

    /// <summary>
    /// Wraps one measurement in log lines and returns it unchanged, null on any failure, which the
    /// caller filters out.
    /// </summary>
    private async Task<MirrorTestResult?> TestAndLogMirrorAsync(string url)
    {
        _log("🚀 Testing: " + url);
        var result = await MeasureLatencyAndDownloadSpeedAsync(url);

        if (result != null)
        {
            _log("   🕵‍♂ Results for:");
            _log("   🔗 URL: " + url);
            _log($"   🔌 Latency: {result.Latency} ms ⏱");
            _log($"   🧮 Download Time: {result.Duration} ms");
            _log($"   📦 Data Received: {result.Bytes} bytes");
            _log($"   ⚡ Speed: {result.Speed:F2} KB/s");
            _log("   ✅ Verdict: Pretty decent! 🎉\n");
        }
        else
        {
            _log("   💀 This mirror ghosted us! Moving on... 👻\n");
        }

        return result;
    }

    #region Network Type Detection (ONE-TIME)

    /// <summary>
    /// Returns "none" when the OS reports no network at all; any exception becomes a
    /// "detection_failed (...)" label so detection never stops the mirror test.
    /// </summary>
    private async Task<string> GetNetworkTypeAsync()
    {
        try
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return "none";
            }

            return await GetWindowsNetworkTypeAsync();
        }
        catch (Exception ex)
        {
            return $"detection_failed ({ex.Message})";
        }
    }

    private async Task<string> GetWindowsNetworkTypeAsync()
    {
        // Only interfaces that are up and not loopback, fastest first, so when several qualify the
        // highest-speed one decides the label.
        var activeInterfaces = NetworkInterface.GetAllNetworkInterfaces()
            .Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
                         ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .OrderByDescending(ni => ni.Speed)
            .ToArray();

        foreach (var ni in activeInterfaces)
        {
            long speedBps = ni.Speed;
            var type = ni.NetworkInterfaceType;
            string name = ni.Name.ToLower();

            // Speed is in bits per second and integer-divided, so 1,000,000,000 shows as "1000
            // Mbps" and anything under 1,000,000 shows as 0.
            if (type == NetworkInterfaceType.Ethernet ||
                type == NetworkInterfaceType.GigabitEthernet)
            {
                return $"ethernet ({speedBps / 1_000_000} Mbps)";
            }

            if (type == NetworkInterfaceType.Wireless80211)
            {
                return await GetWifiDetailsAsync(ni);
            }

            // Name keywords are checked only for interfaces that are neither Ethernet nor Wi-Fi;
            // an interface matching nothing is skipped and the next one is tried.
            if (name.Contains("usb") || name.Contains("mobile") || name.Contains("cellular"))
            {
                return "mobile_tethering";
            }
        }

        // Reached when no interface matched: "unknown_connection" if any were up, "none" if the
        // list was empty.
        return activeInterfaces.Any() ? "unknown_connection" : "none";
    }

    private async Task<string> GetWifiDetailsAsync(NetworkInterface wifiInterface)
    {
        try
        {
            // Backslashes and quotes are escaped for the WQL string literal, and spaces become %
            // wildcards so the LIKE pattern matches the name loosely.
            var escapedName = wifiInterface.Name.Replace("\\", "\\\\").Replace("'", "\\'");
            using var searcher = new ManagementObjectSearcher(
                $"SELECT * FROM MSNdis_80211_ReceivedSignalStrength WHERE InstanceName LIKE '%{escapedName.Replace(" ", "%")}%'");
            var results = searcher.Get();

            if (results.Count > 0)
            {
                var signalObj = results.Cast<ManagementObject>().First();
                int rssi = Convert.ToInt32(signalObj["Ndis80211ReceivedSignalStrength"]);
                // Maps RSSI in dBm to a percentage clamped to 0–100: -100 or lower gives 0, -60
                // gives 80, -50 or higher gives 100.
                int quality = Math.Max(0, Math.Min(100, (rssi + 100) * 2));
                return $"wifi ({wifiInterface.Speed / 1_000_000} Mbps, {quality}% signal)";
            }
        }
        catch { }

        // Used when the WMI query throws or finds no matching instance, so Wi-Fi is still
        // reported, just without signal.
        return $"wifi ({wifiInterface.Speed / 1_000_000} Mbps)";
    }

    #endregion

    #region Latency & Speed Testing

    private async Task<MirrorTestResult?> MeasureLatencyAndDownloadSpeedAsync(string url)
    {
        // Relative or malformed URLs are rejected before any request is made.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            _log($"   💥 Invalid URL format: {url}\n");
            return null;
        }

        try
        {
            // This token and the client's own Timeout are both 10 seconds; either one expiring
            // surfaces as OperationCanceledException, caught below as a timeout.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var totalWatch = Stopwatch.StartNew();
            // latencyWatch stops once headers arrive (ResponseHeadersRead), so Latency is time to
            // response headers, while totalWatch also covers reading the body.
            var latencyWatch = Stopwatch.StartNew();

            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            // Asks for bytes 0 through 1,048,575, the first MiB; Bytes records how much was
            // actually read.
            request.Headers.Range = new RangeHeaderValue(0, 1024 * 1024 - 1); // First 1MB

            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token);

            latencyWatch.Stop();
            int latency = (int)latencyWatch.ElapsedMilliseconds;

            var content = await response.Content.ReadAsByteArrayAsync(cts.Token);
            totalWatch.Stop();

            int totalTime = (int)totalWatch.ElapsedMilliseconds;
            int bytes = content.Length;
            // E.g. 1,048,576 bytes in 2,000 ms is 1024 KB over 2 s, giving 512 KB/s.
            double speedKbps = (bytes / 1024.0) / (totalTime / 1000.0);

            return new MirrorTestResult
            {
                Url = url,
                Latency = latency,
                Duration = totalTime,
                Bytes = bytes,
                Speed = speedKbps
            };
        }
        catch (OperationCanceledException)
        {
            _log("   ⏰ Timeout: This mirror took longer than 10 seconds to respond. Ain't nobody got time for that!\n");
        }
        catch (Exception ex)
        {
            _log($"   💥 Boom! Error testing {url}: {ex.Message}\n");
        }

        return null;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Only appends; text leaves through GetLogText or the server callback.
    /// </summary>
    private void _log(string message)
    {
        _logBuffer.Add(message);
    }

    /// <summary>
    /// Many messages already end with "\n", so joining with "\n" leaves blank lines between blocks.
    /// </summary>
    public string GetLogText() => string.Join("\n", _logBuffer);

    public string? GetBestUrl()
    {
        return _userInfoContainer.getMirrorTestInfo()?.BestUrl;
    }

    public MirrorTestInfo? GetLastMirrorTest()
    {
        return _userInfoContainer.getMirrorTestInfo();
    }

    /// <summary>
    /// Returns true if test data is fresh (within the specified time span).
    /// </summary>
    public bool IsTestDataFresh(TimeSpan maxAge)
    {
        var info = _userInfoContainer.getMirrorTestInfo();
        if (info == null) return false;
        // Age counts from the test start (TestTimestamp); e.g. with maxAge one hour, a test
        // started 59 minutes ago is still fresh.
        return (DateTime.UtcNow - info.TestTimestamp) <= maxAge;
    }

    public void ClearMirrorTestData()
    {
        _userInfoContainer.deleteMirrorTestInfo();
    }

    /// <summary>
    /// This disposes only this instance's client; other instances keep sending requests.
    /// </summary>
    public void Dispose()
    {
        _httpClient?.Dispose();
    }

    #endregion
}
