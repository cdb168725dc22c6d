/*
 * Decides whether the internet is reachable by running up to six checks in a fixed order (platform
 * network-access flag, primary HTTP, secondary HTTP, DNS lookup, ICMP ping, TCP connect) and
 * stopping at the first that succeeds. The full method records each check as a step in a
 * CascadingConnectivityResult, while the quick method returns only a bool and uses fixed short
 * timeouts. Failure counts and the set of permanently skipped checks are static and shared by
 * every caller in the process. Once AdaptiveSkipping reaches its limit, a check that keeps failing
 * is dropped from later runs. The public helpers read or reset that shared state.
 */
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Maui.Networking;

namespace LantaVia.Extenstions;

public static class CascadingConnectivityExtensions
{
    private static readonly HttpClient _httpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(5)
    };

    // Track failed attempts to skip unsupported tests
    private static readonly Dictionary<string, int> _testFailureCount = new();
    /// <summary>
    /// Holds check keys such as "ping" or "dns" that ShouldSkipTest has retired; entries are
    /// removed only by ResetPingCapability, and only for "ping".
    /// </summary>
    private static readonly HashSet<string> _permanentlySkippedTests = [];

    // List of connectivity test URLs
    private static readonly List<string> _primaryUrls =
    [
        "https://www.google.com/generate_204",
        "https://detectportal.firefox.com/canonical.html",
        "https://www.msftconnecttest.com/connecttest.txt"
    ];

    /// <summary>
    /// Tried only after every primary URL fails, with SecondaryTimeout as the limit for each
    /// request.
    /// </summary>
    private static readonly List<string> _secondaryUrls =
    [
        "https://www.cloudflare.com",
        "https://www.microsoft.com",
        "https://httpbin.org/ip"
    ];

    /// <summary>
    /// Targets for TestPingConnectivity, tried in list order until one replies.
    /// </summary>
    private static readonly List<string> _dnsServers =
    [
        "8.8.8.8",    // Google DNS
        "1.1.1.1",    // Cloudflare DNS
        "208.67.222.222" // OpenDNS
    ];

/// <summary>
/// Each step follows one pattern. A skipped step is added with skipped=true. Otherwise the step is
/// added and the test runs; success marks the step and the overall result and clears that check's
/// failure count before returning, and failure marks the step and counts it. With default options
/// the worst case waits on every check in turn: 3×5 s primary, 3×7 s secondary, 3 s DNS, 3×3 s ping
/// and 3×4 s socket, about 60 s.
/// </summary>
public static async Task<CascadingConnectivityResult> IsInternetReachableCascadingAsync(
        this IConnectivity connectivity,
        CascadingOptions? options = null)
    {
        // A null options argument falls back to the defaults, so every optional check is enabled.
        var opts = options ?? new CascadingOptions();
        var result = new CascadingConnectivityResult
        {
            StartTime = DateTime.UtcNow
        };

        try
        {
            // Step 0: Check basic connectivity status
            if (ShouldSkipTest("basic", opts))
            {
                result.AddStep("Basic Connectivity Check", true);   
            }
            else
            {
                result.AddStep("Basic Connectivity Check");
                // When the platform reports NetworkAccess.Internet, the run ends here as a success
                // without sending any network request.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    result.SetStepSuccess("Basic Connectivity Check", "Network access available");
                    // SetSuccess also looks the step up by name, so this name must match the one
                    // passed to AddStep.
                    result.SetSuccess("Basic Connectivity Check", "Network access available");
                    ResetFailureCount("basic");
                    return result;
                }
                result.SetStepFailed("Basic Connectivity Check", "No network access detected");
                // Counted only when AdaptiveSkipping is on; see TrackFailure.
                TrackFailure("basic", opts);
            }


            // Step 1: Try primary HTTP connectivity first
            if (ShouldSkipTest("primary-http", opts))
            {
                result.AddStep("Primary HTTP Check", true);
            }
            else
            {
                result.AddStep("Primary HTTP Check");
                var httpResult = await TestHttpEndpoints(_primaryUrls, opts.PrimaryTimeout);
                if (httpResult.Success)
                {
                    result.SetStepSuccess("Primary HTTP Check", $"Connected via {httpResult.SuccessfulUrl}");
                    result.SetSuccess("Primary HTTP Check", $"Connected via {httpResult.SuccessfulUrl}");
                    ResetFailureCount("primary-http");
                    return result;
                }
                result.SetStepFailed("Primary HTTP Check", $"All primary endpoints failed: {httpResult.LastError}");
                TrackFailure("primary-http", opts);
                
                // EnableCascading is consulted only after the primary check actually ran and
                // failed; if that check was skipped, the run goes on to the secondary step.
                if (!opts.EnableCascading)
                {
                    result.SetFailed("Primary HTTP Check", "Cascading disabled, stopping here");
                    return result;
                }
            }

            // Step 2: Try secondary HTTP endpoints
            if (!opts.EnableSecondaryHttp)
            {
                // Disabled steps and adaptively skipped steps are both logged as skipped, with the
                // same message.
                result.AddStep("Secondary HTTP Check", true);
            }
            else if (ShouldSkipTest("secondary-http", opts))
            {
                result.AddStep("Secondary HTTP Check", true);
            }
            else
            {
                result.AddStep("Secondary HTTP Check");
                var httpResult = await TestHttpEndpoints(_secondaryUrls, opts.SecondaryTimeout);
                if (httpResult.Success)
                {
                    result.SetStepSuccess("Secondary HTTP Check", $"Connected via {httpResult.SuccessfulUrl}");
                    result.SetSuccess("Secondary HTTP Check", $"Connected via {httpResult.SuccessfulUrl}");
                    ResetFailureCount("secondary-http");
                    return result;
                }
                result.SetStepFailed("Secondary HTTP Check", $"All secondary endpoints failed: {httpResult.LastError}");
                TrackFailure("secondary-http", opts);
            }

            // Step 3: Try DNS resolution
            if (!opts.EnableDnsTest)
            {
                result.AddStep("DNS Resolution Test", true);
            }
            else if (ShouldSkipTest("dns", opts))
            {
                result.AddStep("DNS Resolution Test", true);
            }
            else
            {
                result.AddStep("DNS Resolution Test");
                var dnsResult = await TestDnsResolution(opts.DnsTimeout);
                if (dnsResult.Success)
                {
                    result.SetStepSuccess("DNS Resolution Test", $"DNS resolution working: {dnsResult.Message}");
                    result.SetSuccess("DNS Resolution Test", $"DNS resolution working: {dnsResult.Message}");
                    ResetFailureCount("dns");
                    return result;
                }
                result.SetStepFailed("DNS Resolution Test", $"DNS resolution failed: {dnsResult.Message}");
                TrackFailure("dns", opts);
            }

            // Step 4: Try ICMP Ping
            if (!opts.EnablePingTest)
            {
                result.AddStep("ICMP Ping Test", true);
            }
            else if (ShouldSkipTest("ping", opts))
            {
                result.AddStep("ICMP Ping Test", true);
            }
            else
            {
                result.AddStep("ICMP Ping Test");
                // TestPingConnectivity applies PingTimeout to each of its three hosts, so this
                // step can take up to three times that value.
                var pingResult = await TestPingConnectivity(opts.PingTimeout);
                if (pingResult.Success)
                {
                    result.SetStepSuccess("ICMP Ping Test", $"Ping successful: {pingResult.Message}");
                    result.SetSuccess("ICMP Ping Test", $"Ping successful: {pingResult.Message}");
                    ResetFailureCount("ping");
                    return result;
                }
                result.SetStepFailed("ICMP Ping Test", $"Ping failed: {pingResult.Message}");
                TrackFailure("ping", opts);
            }

            // Step 5: Try socket connectivity to reliable hosts
            if (!opts.EnableSocketTest)
            {
                result.AddStep("Socket Connectivity Test", true);
            }
            else if (ShouldSkipTest("socket", opts))
            {
                result.AddStep("Socket Connectivity Test", true);
            }
            else
            {
                result.AddStep("Socket Connectivity Test");
                var socketResult = await TestSocketConnectivity(opts.SocketTimeout);
                if (socketResult.Success)
                {
                    result.SetStepSuccess("Socket Connectivity Test", $"Socket connection successful: {socketResult.Message}");
                    result.SetSuccess("Socket Connectivity Test", $"Socket connection successful: {socketResult.Message}");
                    ResetFailureCount("socket");
                    return result;
                }
                result.SetStepFailed("Socket Connectivity Test", $"Socket connection failed: {socketResult.Message}");
                TrackFailure("socket", opts);
            }

            // All methods failed
            result.SetFailed("All Methods", "All connectivity verification methods failed");
            // Reached only when no check succeeded; Status becomes Failed, and the finally block
            // still stamps the timing.
            return result;
        }
        catch (Exception ex)
        {
            // An exception escaping any step ends the whole cascade as Failed; the step that was
            // running never gets an EndTime, so its Duration reads zero.
            result.SetFailed("Exception", $"Unexpected error: {ex.Message}");
            return result;
        }
        finally
        {
            // Runs after the return value is chosen; because the result is a reference object, the
            // caller still sees EndTime and Duration set.
            result.EndTime = DateTime.UtcNow;
            result.Duration = result.EndTime - result.StartTime;
        }
    }

    // Simplified version but with same cascading logic
    public static async Task<bool> IsInternetReachableQuickCascadingAsync(
        this IConnectivity connectivity,
        bool skipPing = true)
    {
        // First check if we have basic network connectivity
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            return true;
        }
            
        // Quick check with primary HTTP only
        var httpResult = await TestHttpEndpoints(_primaryUrls, TimeSpan.FromSeconds(3));
        // Three primary URLs at 3 s each, so this check can take about 9 s.
        if (httpResult.Success)
        {
            return true;
        }
            
        // Try DNS resolution before ping
        var dnsResult = await TestDnsResolution(TimeSpan.FromSeconds(2));
        if (dnsResult.Success)
        {
            return true;
        }
            
        // Ping runs only when the caller passes skipPing as false. The skip check uses fresh
        // default options, so ping is skipped once its shared count is above zero, and a count of
        // 3 retires it for good. This method never calls TrackFailure, so those counts come only
        // from the full check.
        if (!skipPing && !ShouldSkipTest("ping", new CascadingOptions()))
        {
            var pingResult = await TestPingConnectivity(TimeSpan.FromSeconds(2));
            if (pingResult.Success)
            {
                return true;
            }
        }
            
        // Reaching here means the platform flag, HTTP, DNS and, if it ran, ping all failed.
        return false;
    }

    /// <summary>
    /// Clears both the ping failure count and its permanent skip, so the next full run tries ping
    /// again; no other check has such a reset here.
    /// </summary>
    public static void ResetPingCapability(this IConnectivity connectivity)
    {
        ResetFailureCount("ping");
        _permanentlySkippedTests.Remove("ping");
    }

    public static bool IsPingSupported(this IConnectivity connectivity)
    {
        return !_permanentlySkippedTests.Contains("ping");
    }

    /// <summary>
    /// Snapshot of the shared state. A missing failure count reads as 0, and a Supported flag turns
    /// false only after ShouldSkipTest has retired that check.
    /// </summary>
    public static DeviceCapabilityInfo GetDeviceCapabilities(this IConnectivity connectivity)
    {
        return new DeviceCapabilityInfo
        {
            PingSupported = !_permanentlySkippedTests.Contains("ping"),
            DnsSupported = !_permanentlySkippedTests.Contains("dns"),
            SocketSupported = !_permanentlySkippedTests.Contains("socket"),
            PingFailureCount = _testFailureCount.GetValueOrDefault("ping", 0),
            DnsFailureCount = _testFailureCount.GetValueOrDefault("dns", 0),
            SocketFailureCount = _testFailureCount.GetValueOrDefault("socket", 0)
        };
    }

    // Helper methods
    private static bool ShouldSkipTest(string testType, CascadingOptions options)
    {
        // Skip if permanently disabled
        if (_permanentlySkippedTests.Contains(testType))
            return true;
            
        // Skip if adaptive skipping is enabled and test failed too many times
        if (options.AdaptiveSkipping && 
            _testFailureCount.GetValueOrDefault(testType, 0) >= options.MaxFailedAttemptsBeforeSkip)
        {
            // Retirement happens on the call after the limit is reached: with the default limit of
            // 3, three tracked failures leave the count at 3, and the next run finds 3 >= 3 and
            // adds the key. A limit of 0 retires a check on its first call.
            _permanentlySkippedTests.Add(testType);
            return true;
        }
            
        // Skip ping if explicitly configured to skip on first failure and ping already failed
        if (testType == "ping" && 
            options.SkipPingOnFirstFailure && 
            _testFailureCount.ContainsKey("ping") && 
            _testFailureCount["ping"] > 0)
        {
            // This skip is not added to the permanent set, so clearing the ping count lets ping
            // run again.
            return true;
        }
            
        return false;
    }

    private static void TrackFailure(string testType, CascadingOptions options)
    {
        // With AdaptiveSkipping off, failures are not counted at all, so neither adaptive
        // retirement nor SkipPingOnFirstFailure can be triggered by that run.
        if (!options.AdaptiveSkipping)
            return;
            
        lock (_testFailureCount)
            _testFailureCount[testType] = _testFailureCount.GetValueOrDefault(testType, 0) + 1;
    }

    private static void ResetFailureCount(string testType)
    {
        // Removing the key rather than storing 0 makes GetValueOrDefault read 0 and ContainsKey
        // return false.
        lock (_testFailureCount)
            _testFailureCount.Remove(testType);
    }

    /// <summary>
    /// Tries the URLs in order with a fresh client whose Timeout bounds each request, and returns
    /// on the first 2xx status.
    /// </summary>
    private static async Task<HttpTestResult> TestHttpEndpoints(List<string> urls, TimeSpan timeout)
    {
        using var client = new HttpClient { Timeout = timeout };
        
        foreach (var url in urls)
        {
            try
            {
                using var response = await client.GetAsync(url);
                // A non-2xx answer is not treated as an error; the loop moves on without recording
                // it.
                if (response.IsSuccessStatusCode)
                {
                    return new HttpTestResult { Success = true, SuccessfulUrl = url };
                }
            }
            catch (Exception ex)
            {
                // Only an exception from the last URL is reported; exceptions from earlier URLs
                // are dropped. If the last URL instead answers with a non-2xx status, the generic
                // message at the end is returned.
                if (url == urls.Last())
                {
                    return new HttpTestResult 
                    { 
                        Success = false, 
                        LastError = ex.Message 
                    };
                }
            }
        }
        
        return new HttpTestResult { Success = false, LastError = "All endpoints failed" };
    }

    /// <summary>
    /// A lookup of one fixed host name counts as success when it returns at least one address.
    /// Hitting the timeout cancels the lookup, and the resulting exception's message becomes the
    /// failure message.
    /// </summary>
    private static async Task<TestResult> TestDnsResolution(TimeSpan timeout)
    {
        try
        {
            // Cancel after timeout
            using var cts = new CancellationTokenSource(timeout);
            
            // Resolve a reliable host
            var addresses = await Dns.GetHostAddressesAsync("www.google.com", cts.Token);
            
            if (addresses != null && addresses.Length > 0)
            {
                return new TestResult 
                { 
                    Success = true, 
                    Message = $"Resolved to {addresses.Length} addresses" 
                };
            }
            
            return new TestResult { Success = false, Message = "No addresses resolved" };
        }
        catch (Exception ex)
        {
            return new TestResult { Success = false, Message = ex.Message };
        }
    }
    
    private static async Task<TestResult> TestPingConnectivity(TimeSpan timeout)
    {
        foreach (var host in _dnsServers)
        {
            try
            {
                using var ping = new Ping();
                // The timeout is converted to whole milliseconds for each host, so the default 3 s
                // becomes 3000. A reply with any status other than Success falls through to the
                // next host.
                var reply = await ping.SendPingAsync(host, (int)timeout.TotalMilliseconds);
                
                if (reply.Status == IPStatus.Success)
                {
                    return new TestResult 
                    { 
                        Success = true, 
                        Message = $"Ping to {host} successful ({reply.RoundtripTime}ms)" 
                    };
                }
            }
            catch (Exception ex)
            {
                // As with HTTP, only an exception on the last host is reported.
                if (host == _dnsServers.Last())
                {
                    return new TestResult { Success = false, Message = ex.Message };
                }
            }
        }
        
        return new TestResult { Success = false, Message = "All ping attempts failed" };
    }
    
    /// <summary>
    /// Opens a plain TCP connection to three fixed host and port pairs in turn; reaching any of
    /// them counts as success.
    /// </summary>
    private static async Task<TestResult> TestSocketConnectivity(TimeSpan timeout)
    {
        // Try multiple reliable ports
        var endpoints = new[]
        {
            (Host: "www.google.com", Port: 80),
            (Host: "www.microsoft.com", Port: 80),
            (Host: "1.1.1.1", Port: 53) // Cloudflare DNS
        };
        
        foreach (var endpoint in endpoints)
        {
            try
            {
                // If Task.Delay wins the race, the pending connect is abandoned and the client is
                // disposed at the end of this iteration. Each endpoint therefore waits at most the
                // timeout, about 12 s in total with the default 4 s.
                using var client = new System.Net.Sockets.TcpClient();
                
                // Set a connection timeout
                var connectTask = client.ConnectAsync(endpoint.Host, endpoint.Port);
                
                // Wait for connection or timeout
                if (await Task.WhenAny(connectTask, Task.Delay(timeout)) == connectTask 
                    && client.Connected)
                {
                    return new TestResult 
                    { 
                        Success = true, 
                        Message = $"Socket connection to {endpoint.Host}:{endpoint.Port} successful" 
                    };
                }
            }
            catch (Exception ex)
            {
                // Tuple equality compares both host and port, so this matches only the final
                // endpoint.
                if (endpoint == endpoints.Last())
                {
                    return new TestResult { Success = false, Message = ex.Message };
                }
            }
        }
        
        return new TestResult { Success = false, Message = "All socket connections failed" };
    }
}
