/*
 * Settings for one cascading run; the defaults enable every check. The HTTP, ping and socket
 * timeouts apply to each endpoint or host rather than to the whole step.
 * MaxFailedAttemptsBeforeSkip is compared with >=, so with AdaptiveSkipping on, a value of 0
 * retires a check on its first call.
 */
using System.Net.NetworkInformation;
using Microsoft.Maui.Networking;

namespace LantaVia.Extenstions;

public class CascadingOptions
{
    public bool EnableCascading { get; set; } = true;
    public TimeSpan PrimaryTimeout { get; set; } = TimeSpan.FromSeconds(5);
    public TimeSpan SecondaryTimeout { get; set; } = TimeSpan.FromSeconds(7);
    public TimeSpan DnsTimeout { get; set; } = TimeSpan.FromSeconds(3);
    public TimeSpan PingTimeout { get; set; } = TimeSpan.FromSeconds(3);
    public TimeSpan SocketTimeout { get; set; } = TimeSpan.FromSeconds(4);
    public bool EnablePingTest { get; set; } = true;
    public bool EnableDnsTest { get; set; } = true;
    public bool EnableSocketTest { get; set; } = true;
    public bool EnableSecondaryHttp { get; set; } = true;
    public bool SkipPingOnFirstFailure { get; set; } = true;
    
    // Options for adaptive skipping
    public bool AdaptiveSkipping { get; set; } = true;
    public int MaxFailedAttemptsBeforeSkip { get; set; } = 3;
}
