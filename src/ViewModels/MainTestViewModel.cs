using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Extenstions;
using LantaVia.Utils;

namespace LantaVia.ViewModels;

public partial class MainTestViewModel : ObservableObject
{
    private readonly IUserInfoContainer _appAuthenticationContainer;
    private readonly HomePageApiService _service;

    public MainTestViewModel(HomePageApiService apiService, IUserInfoContainer infoContainer)
    {
        _service = apiService;
        _appAuthenticationContainer = infoContainer;
    }

    /// <summary>
    /// Fetches the external token and stores it with the mains test series address and the login
    /// address. A course id, when given, narrows the list to that course, the way the live-class
    /// list is asked for by course_id. Returns false when the call fails or the address is missing.
    /// </summary>
    public async Task<bool> FetchExternalToken(string courseId)
    {
        var result = await _service.GetExternalAuthToken();

        var externalDashboardData = result.Data;

        if (externalDashboardData != null && externalDashboardData.At != null && result.Status == Status.Success)
        {
            // Same token steps as the prelims test: URL-safe Base64, the user id removed, reversed.
            var baseurl = StringExtensions.UrlSafeBase64Decode(externalDashboardData.At);
            var temp = _appAuthenticationContainer.getUserInfo()?.personal_info?.id ?? "";
            var token = new string(baseurl.Replace(temp, "").Reverse().ToArray());

            _appAuthenticationContainer.updateExternalToken(token);
            if (externalDashboardData.Mains_test_series_list_url?.Length > 10 && externalDashboardData.Login_web_url != null)
            {
                var url = externalDashboardData.Mains_test_series_list_url;
                if (!string.IsNullOrEmpty(courseId))
                {
                    url += "?course_id=" + courseId;
                }
                _appAuthenticationContainer.updateExternalUrl(url);
                _appAuthenticationContainer.updateExternalLoginUrl(externalDashboardData.Login_web_url);
                return true;
            }
        }
        return false;
    }
}
