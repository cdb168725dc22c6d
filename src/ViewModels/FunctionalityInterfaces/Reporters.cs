using LantaVia.ApiService.NetworkModels;

namespace LantaVia.ViewModels.FunctionalityInterfaces;

/// <summary>
/// Sends an error, with its data and description, to the server's error log.
/// </summary>
public interface IErrorLogReporter
{
    Task sendErrorEvents(string error, string data, string description);
}

/// <summary>
/// Reports an anomaly seen on this device to the server.
/// </summary>
public interface IAnomalyReporter
{
    void Report(AnomalyRequest data);
}
