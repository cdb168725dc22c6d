using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.ApiService;

/// <summary>
/// Makes the HttpClient each API service uses: requests go through TokenHandler, which adds the
/// token and device headers, and relative paths resolve under the given base address.
/// </summary>
public static class ApiClient
{
    /// <summary>
    /// When LANTAVIA_API_URL is set, the base address keeps its path but goes to that variable's
    /// scheme, host and port instead.
    /// </summary>
    public static HttpClient GetHttpClient(string baseUrl)
    {
        var services = IPlatformApplication.Current!.Services;
        var handler = new TokenHandler(new HttpClientHandler(), services.GetRequiredService<ISmallDataStorage>(), services.GetRequiredService<UniqueIdHelper>());
        var address = new Uri(baseUrl);
        var apiUrl = Environment.GetEnvironmentVariable("LANTAVIA_API_URL");
        if (!string.IsNullOrEmpty(apiUrl))
        {
            var target = new Uri(apiUrl);
            address = new UriBuilder(address) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
        }
        return new HttpClient(handler) { BaseAddress = address };
    }
}
