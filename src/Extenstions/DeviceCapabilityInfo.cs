using System.Net.NetworkInformation;
using Microsoft.Maui.Networking;
using LantaVia.Extenstions;

namespace LantaVia.Extenstions;

/// <summary>
/// Contains information about device network capabilities
/// </summary>
public class DeviceCapabilityInfo
{
    /// <summary>
    /// Indicates whether ICMP Ping is supported on this device
    /// </summary>
    public bool PingSupported { get; set; }
    
    /// <summary>
    /// Indicates whether DNS resolution works on this device
    /// </summary>
    public bool DnsSupported { get; set; }
    
    /// <summary>
    /// Indicates whether Socket connections work on this device
    /// </summary>
    public bool SocketSupported { get; set; }
    
    /// <summary>
    /// Number of failed ping attempts
    /// </summary>
    public int PingFailureCount { get; set; }
    
    /// <summary>
    /// Number of failed DNS attempts
    /// </summary>
    public int DnsFailureCount { get; set; }
    
    /// <summary>
    /// Number of failed socket attempts
    /// </summary>
    public int SocketFailureCount { get; set; }
}
