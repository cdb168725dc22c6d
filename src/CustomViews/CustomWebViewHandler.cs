/*
 * Customises the Windows WebView2 behind a CustomWebview once its core is ready. Top-level
 * document requests get an emb header, plus the stored bearer token when they fall inside the
 * login or external site. Each navigation may be mapped to a course route, to a logout from the
 * Store page, or to a token fetch that replaces a visit to the login page. New windows carrying
 * the external-browser marker open in the system browser.
 */
using Microsoft.Maui.Handlers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.CustomViews;

public class CustomWebViewHandler : WebViewHandler
{
    private readonly IUserInfoContainer _infoContainer;
    private readonly MainTestViewModel _viewModel;

    public CustomWebViewHandler(IUserInfoContainer infoContainer, MainTestViewModel viewModel,
        ISmallDataStorage smallDataStorage)
    {
        _infoContainer = infoContainer;
        _viewModel = viewModel;
    }

    protected override void ConnectHandler(WebView2 platformView)
    {
        base.ConnectHandler(platformView);

        // Only CustomWebview instances get the hooks; other web views keep the stock behaviour.
        if (VirtualView is CustomWebview)
        {
            platformView.CoreWebView2Initialized += PlatformView_CoreWebView2Initialized;
        }
    }

    private void PlatformView_CoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args)
    {
        // Every context-menu request is marked handled, so no menu shows.
        sender.CoreWebView2.ContextMenuRequested += (s, eventArgs) => { eventArgs.Handled = true; };
        sender.CoreWebView2.Settings.AreDevToolsEnabled = false;

        // The wildcard filter over all contexts makes WebView2 raise WebResourceRequested for
        // every request; the handler then keeps only documents.
        sender.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
        sender.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

        sender.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
        sender.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
    }

    private async void CoreWebView2_NewWindowRequested(CoreWebView2 sender, CoreWebView2NewWindowRequestedEventArgs args)
    {
        string url = args.Uri;

        // Other new-window requests keep WebView2's default handling.
        if (url.Contains("target=external_browser"))
        {
            args.Handled = true;
            try
            {
                await Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception e)
            {
            }
        }
    }

    private async void CoreWebView2_NavigationStarting(CoreWebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        try
        {
            var loginUrl = _infoContainer.getExternalLoginUrl();
            var userInfo = _infoContainer.getUserInfo();
            var startUrl = "https://" + userInfo?.personal_info?.public_domain_url + "/courses/";

            var url = args.Uri;
            var publicUrl = loginUrl is null ? url : url.Replace(loginUrl, "");

            var isOnParticularShellPage =
                Shell.Current.CurrentState.Location.OriginalString.Contains("Store");

            // The login prefix is stripped first, then all slashes. The login address followed by
            // only a slash therefore leaves an empty string, within the 5-character limit below.
            var cleanedUrl = publicUrl;
            if (cleanedUrl.Contains("/"))
                cleanedUrl = cleanedUrl.Replace("/", "");

            // On the Store page, reaching the login address logs the user out and skips the course
            // handling below.
            if (
                isOnParticularShellPage
                && loginUrl != null
                && url.Contains(loginUrl)
                && Shell.Current is AppShell appShell
            )
            {
                await appShell.Logout();
                return;
            }

            if (url.Contains(startUrl) && isOnParticularShellPage)
            {
                // Takes the last non-empty path segment. A URL ending in courses/42 gives 42 and
                // opens CourseDetails with ItemId 42, while one ending in courses/ gives courses
                // and goes to the Course root.
                var substr = url
                    .Split("/", StringSplitOptions.None)
                    .Where(e => e.Length > 0)
                    .ToArray()
                    .LastOrDefault("");

                if (substr == null || substr == "" || substr.Equals("courses"))
                    await Shell.Current.GoToAsync("//Course");
                else
                {
                    await Shell.Current.GoToAsync("CourseDetails", false, new Dictionary<string, object>
                    {
                        { "ItemId", substr }
                    });
                }
            }
            else if (cleanedUrl.Length <= 5)
            {
                // A visit to the login address is swapped for a token fetch unless it is also the
                // redirect address. On a true result the view goes to the redirect address, and a
                // failure is only logged.
                var redirectUri = _infoContainer.getExternalUrl();

                if (url.Contains(loginUrl ?? "############") &&
                    !url.Contains(redirectUri ?? "#########"))
                {
                    // Cancel is set before the first await, while WebView2 still reads the event
                    // arguments.
                    args.Cancel = true;
                    await Task.Delay(200);

                    try
                    {
                        if (await _viewModel.FetchExternalToken(""))
                            sender?.Navigate(redirectUri);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(@"Data fetch failed: " + exception.Message);
                    }
                }
            }
        }
        catch (Exception e)
        {
        }
    }

    private void CoreWebView2_WebResourceRequested(CoreWebView2 sender, CoreWebView2WebResourceRequestedEventArgs args)
    {
        // Only top-level documents are changed; scripts, images and other resources pass
        // untouched.
        if (args.ResourceContext != CoreWebView2WebResourceContext.Document)
            return;

        var requestHeaders = args.Request.Headers;

        requestHeaders.SetHeader("emb", "1");

        var userInfo = _infoContainer.getUserInfo();

        var loginUrl = _infoContainer.getExternalLoginUrl();
        var baseUrl = _infoContainer.getExternalUrl();

        // Without both stored addresses, only the emb header is added.
        if (loginUrl == null || baseUrl == null)
            return;

        var isFreeRequest = IsWithinSite(args.Request.Uri, loginUrl) || IsWithinSite(args.Request.Uri, baseUrl);

        if (!isFreeRequest)
            return;

        var token = _infoContainer.getExternalToken();

        requestHeaders.SetHeader("Authorization", $"Bearer {token}");
    }

    /// <summary>
    /// True when both strings parse as absolute URIs, share scheme, host and port ignoring case,
    /// and the request path starts with the site path. For a site path of /app, a request for
    /// /app/page on the same host matches.
    /// </summary>
    private static bool IsWithinSite(string requestUrl, string siteUrl)
    {
        if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out var request) ||
            !Uri.TryCreate(siteUrl, UriKind.Absolute, out var site))
            return false;

        if (Uri.Compare(request, site, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) != 0)
            return false;

        return request.AbsolutePath.StartsWith(site.AbsolutePath, StringComparison.OrdinalIgnoreCase);
    }
}
