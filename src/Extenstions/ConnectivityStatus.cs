namespace LantaVia.Extenstions;

/// <summary>
/// The outcome of a connectivity check; Unknown until a step succeeds or all fail.
/// </summary>
public enum ConnectivityStatus
{
    Unknown,
    Success,
    Failed
}
