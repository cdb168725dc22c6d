using LantaVia.Utils;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The web pages' common step: the view model stores the external address in the container, then
/// the web view opens it, or the notice shows when there is none.
/// </summary>
internal static class ExternalWebPage
{
    public static async Task Show(Func<Task<bool>> storeUrl, WebView webview, View notice, IUserInfoContainer infoContainer)
    {
        var hasUrl = await storeUrl();
        if (hasUrl)
            webview.Source = infoContainer.getExternalUrl();
        webview.IsVisible = hasUrl;
        notice.IsVisible = !hasUrl;
    }
}
