/*
 * Holds the outcome of one cascading run: an overall Status, the winning check or the failure
 * reason, the timing, and an ordered list of steps. The extension methods add a step before each
 * check and then update it by name, so the step names given to AddStep and to the Set methods must
 * match exactly.
 */
using System.Net.NetworkInformation;
using Microsoft.Maui.Networking;

namespace LantaVia.Extenstions;

public class CascadingConnectivityResult
{
    /// <summary>
    /// Derived, never stored: true only while Status is Success.
    /// </summary>
    public bool IsConnected => Status == ConnectivityStatus.Success;
    public ConnectivityStatus Status { get; private set; }
    public string SuccessfulMethod { get; private set; } = string.Empty;
    public string FailureReason { get; private set; } = string.Empty;
    public List<ConnectivityStep> Steps { get; } = new();
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public TimeSpan Duration { get; set; }

    internal void AddStep(string stepName, bool skipped = false)
    {
        Steps.Add(new ConnectivityStep
        {
            Name = stepName,
            StartTime = DateTime.UtcNow,
            Skipped = skipped,
            Message = skipped ? "Skipped - Not supported on this device" : string.Empty
        });
    }

    internal void SetStepSuccess(string stepName, string message)
    {
        // LastOrDefault picks the most recently added step with this name, and an unknown name is
        // silently ignored.
        var step = Steps.LastOrDefault(s => s.Name == stepName);
        if (step != null)
        {
            step.Success = true;
            step.Message = message;
            step.EndTime = DateTime.UtcNow;
        }
    }

    internal void SetStepFailed(string stepName, string message)
    {
        var step = Steps.LastOrDefault(s => s.Name == stepName);
        if (step != null)
        {
            step.Success = false;
            step.Message = message;
            step.EndTime = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Marks the whole run successful and also updates the step with the same name.
    /// </summary>
    internal void SetSuccess(string method, string message)
    {
        Status = ConnectivityStatus.Success;
        SuccessfulMethod = method;
        SetStepSuccess(method, message);
    }

    /// <summary>
    /// Changes only the overall status and reason; no step is updated.
    /// </summary>
    internal void SetFailed(string method, string reason)
    {
        Status = ConnectivityStatus.Failed;
        FailureReason = reason;
    }
}

public class ConnectivityStep
{
    public string Name { get; set; } = string.Empty;
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public bool Skipped { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    /// <summary>
    /// Skipped steps, and steps still running, have no EndTime yet, so their Duration is zero.
    /// </summary>
    public TimeSpan Duration => EndTime == default ? TimeSpan.Zero : EndTime - StartTime;
}
