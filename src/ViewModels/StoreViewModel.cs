/*
 * Prepares the external store page by writing a login URL, a target URL and a token into the
 * shared user info container. Only users whose mains test integration type matches the configured
 * constant, compared ignoring case, get these values. Every other case returns false and leaves
 * the container untouched. The target URL comes from the load_url navigation parameter when one is
 * given, otherwise from the profile's all courses URL.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using LantaVia.Utils;
using LantaVia.Storage;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Constants;
namespace LantaVia.ViewModels;

[QueryProperty(nameof(LoadUrl), "load_url")]

public partial class StoreViewModel(
    IUserInfoContainer infoContainer,
    ISmallDataStorage smallDataStorage
) : ObservableObject
{
    private readonly IUserInfoContainer _appAuthenticationContainer = infoContainer;
    private readonly ISmallDataStorage _smallDataStorage =
        smallDataStorage;
    [ObservableProperty]
    string? loadUrl;

    public async Task<bool> SetUrlInfo()
    {

        var userInfo = _appAuthenticationContainer.getUserInfo();
        // get url and token
        if (userInfo?.personal_info?.mains_test_integration_type?.Equals(AppConstants.INEGRATION_TYPE_ON_LORVERIX, StringComparison.OrdinalIgnoreCase)==true)
        {

            if (userInfo?.personal_info.public_domain_url != null && userInfo?.personal_info.login_web_url != null)
            {
                // A missing stored token becomes an empty string.
                var externalToken = await _smallDataStorage.GetToken()
                    ?? "";

                // The login path is joined to the domain with no slash added.
                var url =
                 "https://" + userInfo.personal_info.public_domain_url + (userInfo.personal_info.login_web_url);

                _appAuthenticationContainer.updateExternalLoginUrl(url);
                if (LoadUrl == null)
                {
                    _appAuthenticationContainer.updateExternalUrl(userInfo.personal_info.all_courses_url ?? "");
                }
                else
                {
                    _appAuthenticationContainer.updateExternalUrl(LoadUrl ?? "");
                }
                _appAuthenticationContainer.updateExternalToken(externalToken);

                return true;
            }
        }
        return false;
    }
}
