/*
 * Prepares the external test site for the prelims test page by storing a login URL, a target URL
 * and a token in the shared user info container, and reports success as a Boolean. The values
 * course_item_id, course_name and slug arrive as Shell query parameters. When both the item id and
 * the name are present, the URLs are built from the cached profile and the stored token. Otherwise
 * an external auth token is requested from HomePageApiService.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Constants;
using LantaVia.Extenstions;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.ViewModels;

[QueryProperty(nameof(CourseItemId), "course_item_id")]
[QueryProperty(nameof(CourseName), "course_name")]
[QueryProperty(nameof(Slug), "slug")]
public partial class PrelimsTestViewModel : ObservableObject
{
    private readonly IUserInfoContainer _appAuthenticationContainer;
    private readonly ISmallDataStorage _smallDataStorage;

    [ObservableProperty]
    string? courseItemId;

    [ObservableProperty]
    string? courseName;

    [ObservableProperty]
    string? slug;

    private readonly HomePageApiService _service;

    public PrelimsTestViewModel(
        IUserInfoContainer infoContainer,
        ISmallDataStorage smallDataStorage,
        HomePageApiService apiService
    )
    {
        _appAuthenticationContainer = infoContainer;
        _smallDataStorage = smallDataStorage;
        _service = apiService;
    }

    public async Task<bool> FetchExternalToken()
    {
        // A null or empty item id or course name sends the call to the API path below instead.
        if (
            CourseItemId != null
            && CourseItemId != string.Empty
            && CourseName != null
            && CourseName != string.Empty
        )
        {
            var userInfo = _appAuthenticationContainer.getUserInfo();
            // get courses name
            var name = CourseName?.ToLower().Replace(" ", "-");

            // get url and token
            if (
                userInfo?.personal_info?.public_domain_url != null
                && userInfo?.personal_info.login_web_url != null
            )
            {
                // A missing stored token is passed on as an empty string.
                var externalToken = await _smallDataStorage.GetToken() ?? "";

                var url =
                    "https://"
                    + userInfo.personal_info.public_domain_url
                    + (userInfo.personal_info.login_web_url);

                _appAuthenticationContainer.updateExternalLoginUrl(url);
                _appAuthenticationContainer.updateExternalUrl(
                    $"https://{userInfo.personal_info.public_domain_url}/{AppConstants.MCQ_TEST_SUB_URL}/{Slug}/{CourseItemId}/"
                );
                _appAuthenticationContainer.updateExternalToken(externalToken);

                return true;
            }

            // Missing profile URLs end the call here with false, and the API path is not tried.
            return false;
        }
        var result = await _service.GetExternalAuthToken();

        var externalDashboardData = result.Data;

        if (
            externalDashboardData != null
            && externalDashboardData.At != null
            && result.Status == Status.Success
        )
        {
            var baseurl = StringExtensions.UrlSafeBase64Decode(externalDashboardData.At);

            var temp =
                _appAuthenticationContainer
                    .getUserInfo()
                    ?.personal_info?.id ?? "";

            // Every occurrence of the user's id is removed from the decoded text, and the
            // remaining characters are reversed to form the token.
            var token = new string(
                baseurl.Replace(temp, "").Reverse().ToArray()
            );

            // The token is stored before the URL check, so it is updated even when the method then
            // returns false.
            _appAuthenticationContainer.updateExternalToken(token);
            // The list URL must be longer than 10 characters, and a login URL must be present.
            if (
                externalDashboardData.Prelims_test_series_list_url
                    ?.Length > 10
                && externalDashboardData != null
                && externalDashboardData.Login_web_url != null
            )
            {
                var url3 = externalDashboardData.Login_web_url;

                _appAuthenticationContainer.updateExternalUrl(
                    externalDashboardData.Prelims_test_series_list_url
                        ?? ""
                );
                _appAuthenticationContainer.updateExternalLoginUrl(url3);

                return true;
            }
            return false;
        }

        if (!result.Message!.ShouldMaskError())
        {
            var status = result.Status;
            return false;
        }
        return false;
    }
}
