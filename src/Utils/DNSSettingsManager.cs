/*
 * Switches the DNS servers of the machine's physical, IP-enabled network adapters between a fixed
 * pair of addresses and DHCP-assigned servers through WMI, and reports which mode is in effect.
 * Every operation starts from GetActiveNetworkAdapters, which queries
 * Win32_NetworkAdapterConfiguration and drops adapters whose description marks them as virtual.
 * The setters then call SetDNSServerSearchOrder on each remaining adapter. The current mode is
 * judged only by whether any adapter's first DNS server equals CLOUDFLARE_PRIMARY, and ToggleDNS
 * uses that check to pick the opposite setter. Results come back as DNSOperationResult values
 * rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace LantaVia.Utils
{
public class DNSSettingsManager
{
    /// <summary>
    /// Written as the first server in the search order; IsAdapterUsingCloudflare compares only this
    /// value, so the second address plays no part in detecting the mode.
    /// </summary>
    private const string CLOUDFLARE_PRIMARY = "1.1.1.1";
    private const string CLOUDFLARE_SECONDARY = "8.8.8.8";

    /// <summary>
    /// True when at least one filtered adapter lists CLOUDFLARE_PRIMARY first, so with two adapters
    /// where only one matches it is still true; any failure reads as false, which makes ToggleDNS
    /// choose SetCloudflareDNS.
    /// </summary>
    public static bool IsUsingCloudflare
    {
        get
        {
            try
            {
                return GetActiveNetworkAdapters().Any(adapter => IsAdapterUsingCloudflare(adapter));
            }
            catch
            {
                return false;
            }
        }
    }

    public static string CurrentDNSDescription
    {
        get
        {
            try
            {
                if (IsUsingCloudflare)
                    return "Cloudflare DNS (1.1.1.1) - Fast & Secure";
                else
                    return "Automatic DNS (ISP Default)";
            }
            catch
            {
                return "Unable to determine DNS settings";
            }
        }
    }

    /// <summary>
    /// The choice applies to every filtered adapter, not only those that matched, and the check and
    /// the set each run their own WMI query.
    /// </summary>
    public static DNSOperationResult ToggleDNS()
    {
        if (!IsUsingCloudflare)
        {
            return SetCloudflareDNS();
        }
        else
        {
            return SetAutomaticDNS();
        }
    }

    public static DNSOperationResult SetCloudflareDNS()
    {
        try
        {
            var networkAdapters = GetActiveNetworkAdapters();

            if (!networkAdapters.Any())
            {
                return DNSOperationResult.CreateError("No active network adapters found");
            }

            // One accepting adapter makes the whole call succeed, and lastError keeps only the
            // latest failure, reported only when none succeeded; e.g. adapter A returns 91 and
            // adapter B returns 0, so the result is a success and A's error is dropped.
            bool success = false;
            string lastError = "";

            foreach (var adapter in networkAdapters)
            {
                try
                {
                    var dnsServers = new[] { CLOUDFLARE_PRIMARY, CLOUDFLARE_SECONDARY };
                    // The return value is a WMI code; only 0 counts as success here, and any other
                    // code is turned into text by GetErrorMessage.
                    var result = (uint)adapter.InvokeMethod("SetDNSServerSearchOrder", new object[] { dnsServers });
                    if (result == 0) // Success
                    {
                        success = true;
                    }
                    else
                    {
                        lastError = GetErrorMessage(result);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one adapter is recorded and the loop moves on, so one adapter
                    // cannot stop the others from being changed.
                    lastError = ex.Message;
                }
            }

            return success ?
                DNSOperationResult.CreateSuccess("DNS switched to Cloudflare successfully") :
                DNSOperationResult.CreateError($"Failed to set Cloudflare DNS: {lastError}");
        }
        catch (Exception ex)
        {
            // Reached only by errors outside the per-adapter loop; query errors never get here
            // because GetActiveNetworkAdapters returns an empty list instead, which ends at the
            // no-adapters result.
            return DNSOperationResult.CreateError("Error accessing network settings", ex);
        }
    }

    public static DNSOperationResult SetAutomaticDNS()
    {
        try
        {
            var networkAdapters = GetActiveNetworkAdapters();

            if (!networkAdapters.Any())
            {
                return DNSOperationResult.CreateError("No active network adapters found");
            }

            bool success = false;
            string lastError = "";

            foreach (var adapter in networkAdapters)
            {
                try
                {
                    // Setting DNS to null enables automatic DNS (DHCP)
                    var result = (uint)adapter.InvokeMethod("SetDNSServerSearchOrder", new object[] { null });
                    if (result == 0) // Success
                    {
                        success = true;
                    }
                    else
                    {
                        lastError = GetErrorMessage(result);
                    }
                }
                catch (Exception ex)
                {
                    lastError = ex.Message;
                }
            }

            return success ?
                DNSOperationResult.CreateSuccess("DNS switched to Automatic successfully") :
                DNSOperationResult.CreateError($"Failed to set Automatic DNS: {lastError}");
        }
        catch (Exception ex)
        {
            return DNSOperationResult.CreateError("Error accessing network settings", ex);
        }
    }

    /// <summary>
    /// The WMI calls block, so each Async method runs its synchronous counterpart on a thread-pool
    /// thread and returns the same result.
    /// </summary>
    public static async Task<DNSOperationResult> ToggleDNSAsync()
    {
        return await Task.Run(() => ToggleDNS());
    }

    public static async Task<DNSOperationResult> SetCloudflareDNSAsync()
    {
        return await Task.Run(() => SetCloudflareDNS());
    }

    public static async Task<DNSOperationResult> SetAutomaticDNSAsync()
    {
        return await Task.Run(() => SetAutomaticDNS());
    }

    /// <summary>
    /// True when the WMI query runs and returns at least one IP-enabled configuration, counted
    /// before the virtual-adapter filter; any exception gives false, and no write is attempted.
    /// </summary>
    public static bool HasRequiredPermissions()
    {
        try
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True"))
            {
                var results = searcher.Get();
                return results.Count > 0;
            }
        }
        catch (UnauthorizedAccessException)
        {
            return false; // No admin permissions
        }
        catch (Exception)
        {
            return false; // Some other error
        }
    }

    /// <summary>
    /// Yields one line per filtered adapter; a null or empty server list shows as Automatic (DHCP).
    /// An exception appends a single error line after any lines already added.
    /// </summary>
    public static List<string> GetDetailedDNSInfo()
    {
        var info = new List<string>();

        try
        {
            var adapters = GetActiveNetworkAdapters();

            foreach (var adapter in adapters)
            {
                string description = adapter["Description"]?.ToString() ?? "Unknown Adapter";
                string[] dns = adapter["DNSServerSearchOrder"] as string[];

                if (dns != null && dns.Length > 0)
                {
                    info.Add($"{description}: {string.Join(", ", dns)}");
                }
                else
                {
                    info.Add($"{description}: Automatic (DHCP)");
                }
            }
        }
        catch (Exception ex)
        {
            info.Add($"Error retrieving DNS info: {ex.Message}");
        }

        return info;
    }

    /// <summary>
    /// Query failures are swallowed and produce an empty list, which callers treat as having no
    /// active adapters.
    /// </summary>
    private static List<ManagementObject> GetActiveNetworkAdapters()
    {
        var adapters = new List<ManagementObject>();

        try
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True"))
            {
                var results = searcher.Get();
                foreach (ManagementObject adapter in results)
                {
                    // Skip virtual adapters or non-essential adapters
                    var description = adapter["Description"]?.ToString() ?? "";
                    if (!IsVirtualAdapter(description))
                    {
                        adapters.Add(adapter);
                    }
                }
            }
        }
        catch (Exception)
        {
            // Handle WMI query errors
        }

        return adapters;
    }

    /// <summary>
    /// Compares only the first entry of the search order by exact string match; a null or empty
    /// list means DHCP-assigned servers and counts as not using it.
    /// </summary>
    private static bool IsAdapterUsingCloudflare(ManagementObject adapter)
    {
        try
        {
            var dnsServers = adapter["DNSServerSearchOrder"] as string[];
            return dnsServers != null &&
                   dnsServers.Length > 0 &&
                   dnsServers[0] == CLOUDFLARE_PRIMARY;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Case-insensitive substring match: 'Hyper-V Virtual Ethernet Adapter' contains 'Virtual' and
    /// is excluded, while a description with none of the keywords is kept; a null or empty
    /// description counts as virtual.
    /// </summary>
    private static bool IsVirtualAdapter(string description)
    {
        if (string.IsNullOrEmpty(description))
            return true;

        var virtualKeywords = new[]
        {
            "Loopback", "Virtual", "VMware", "VirtualBox", "Hyper-V",
            "TAP", "VPN", "Tunnel"
        };

        return virtualKeywords.Any(keyword =>
            description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Turns SetDNSServerSearchOrder return codes into message text; an unlisted code falls back to
    /// its number, so 66 becomes 'Error code: 66'.
    /// </summary>
    private static string GetErrorMessage(uint errorCode)
    {
        return errorCode switch
        {
            0 => "Success",
            1 => "Success (restart required)",
            64 => "Method not supported",
            65 => "Unknown failure",
            68 => "Invalid parameter",
            70 => "Invalid IP address",
            84 => "IP not enabled on adapter",
            91 => "Access denied - Run as Administrator",
            92 => "Out of memory",
            97 => "Interface not configurable",
            100 => "DHCP not enabled on adapter",
            _ => $"Error code: {errorCode}"
        };
    }

    // Result class for better error handling
    public class DNSOperationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }

        public static DNSOperationResult CreateSuccess(string message = "Operation completed successfully")
        {
            return new DNSOperationResult { Success = true, Message = message };
        }

        /// <summary>
        /// Exception is filled only when a caller passes one; the per-adapter failures in the
        /// setters pass text only, so it stays null there.
        /// </summary>
        public static DNSOperationResult CreateError(string message, Exception ex = null)
        {
            return new DNSOperationResult { Success = false, Message = message, Exception = ex };
        }
    }
}
}
