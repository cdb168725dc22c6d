/*
 * Builds the external chat login URL, chat URL and token from the current user's personal info and
 * writes them back into the user info container. Call SetupChatUrls after user info is loaded; it
 * returns whether the URLs could be built.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.ViewModels;
public partial class ChatViewModel : ObservableObject
{
	public ChatViewModel(IUserInfoContainer infoContainer, ISmallDataStorage smallDataStorage, LoginAndAuthService authService, HomePageApiService apiService)
	{
		this.infoContainer = infoContainer;
		this.smallDataStorage = smallDataStorage;
	}
	private readonly IUserInfoContainer infoContainer;
	private readonly ISmallDataStorage smallDataStorage;

	public async Task<bool> SetupChatUrls() {

		UserInfo? userInfo = infoContainer.getUserInfo();
		// Both the domain and the login path must be present; if either is null, nothing is
		// updated and false is returned.
		if (userInfo?.personal_info.public_domain_url != null)
			{
				if (userInfo?.personal_info.login_web_url != null){

					// A missing token becomes an empty string, so a token value is still stored.
					var token = await smallDataStorage.GetToken() ?? "";

					var url = "https://" + userInfo.personal_info.public_domain_url +
					userInfo.personal_info.login_web_url;

					infoContainer.updateExternalLoginUrl(url);
					infoContainer.updateExternalUrl("https://" + userInfo.personal_info.public_domain_url + "/chat/");
					infoContainer.updateExternalToken(token);

					return true;
				}

			}
		return false;
	}


}
