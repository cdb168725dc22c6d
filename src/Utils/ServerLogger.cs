using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Storage;

namespace LantaVia.Utils;

/// <summary>
/// Sends messages and errors to the server's error log, tagged with the signed-in phone number.
/// </summary>
public class ServerLogger(UserLogApiService logApiService, ISmallDataStorage storage)
{
    public async Task LogError(string message, string? error = null, string? data = null)
    {
        await logApiService.RecordError(new RecordErrorModel
        {
            Mobile = await storage.getPhoneNumber() ?? "",
            Description = message,
            Error = error,
            Data = data
        });
    }

    public Task LogNormalMessage(string message) => LogError(message);
}
