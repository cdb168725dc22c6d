using System.Net.NetworkInformation;
using Microsoft.Maui.Networking;

namespace LantaVia.Extenstions;

/// <summary>
/// Represents the result of a connectivity test
/// </summary>
internal class TestResult
{
    /// <summary>
    /// Indicates whether the test was successful
    /// </summary>
    public bool Success { get; set; }
    
    /// <summary>
    /// Message containing details about the test result
    /// </summary>
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// Represents the result of an HTTP connectivity test
/// </summary>
internal class HttpTestResult
{
    /// <summary>
    /// Indicates whether the test was successful
    /// </summary>
    public bool Success { get; set; }
    
    /// <summary>
    /// The URL that was successfully connected to
    /// </summary>
    public string SuccessfulUrl { get; set; } = string.Empty;
    
    /// <summary>
    /// The last error message if the test failed
    /// </summary>
    public string LastError { get; set; } = string.Empty;
}
