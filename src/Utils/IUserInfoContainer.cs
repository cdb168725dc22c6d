using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Utils;

/// <summary>
/// Holds the signed-in user's profile in memory (with the parts the database does not keep), the
/// last mirror test, and the external web address, login address and token.
/// </summary>
public interface IUserInfoContainer
{
    UserInfo? getUserInfo();
    void updateUserInfo(UserInfo userInfo);
    void deleteUserInfo();
    MirrorTestInfo? getMirrorTestInfo();
    void updateMirrorTestInfo(MirrorTestInfo info);
    void deleteMirrorTestInfo();
    string? getExternalUrl();
    void updateExternalUrl(string url);
    string? getExternalLoginUrl();
    void updateExternalLoginUrl(string url);
    string? getExternalToken();
    void updateExternalToken(string token);
}

public class UserInfoContainer : IUserInfoContainer
{
    private UserInfo? userInfo;
    private MirrorTestInfo? mirrorTestInfo;
    private string? externalUrl, externalLoginUrl, externalToken;

    public UserInfo? getUserInfo() => userInfo;
    public void updateUserInfo(UserInfo userInfo) => this.userInfo = userInfo;
    /// <summary>
    /// Signing out forgets the profile and everything derived from it.
    /// </summary>
    public void deleteUserInfo()
    {
        userInfo = null;
        mirrorTestInfo = null;
        externalUrl = externalLoginUrl = externalToken = null;
    }
    public MirrorTestInfo? getMirrorTestInfo() => mirrorTestInfo;
    public void updateMirrorTestInfo(MirrorTestInfo info) => mirrorTestInfo = info;
    public void deleteMirrorTestInfo() => mirrorTestInfo = null;
    public string? getExternalUrl() => externalUrl;
    public void updateExternalUrl(string url) => externalUrl = url;
    public string? getExternalLoginUrl() => externalLoginUrl;
    public void updateExternalLoginUrl(string url) => externalLoginUrl = url;
    public string? getExternalToken() => externalToken;
    public void updateExternalToken(string token) => externalToken = token;
}
