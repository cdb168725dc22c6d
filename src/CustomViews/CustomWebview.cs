/*
 * A WebView type that CustomWebViewHandler checks for before attaching its hooks.
 */
using LantaVia.Utils;

namespace LantaVia.CustomViews;

public class CustomWebview : WebView
{
    public CustomWebview()
    {
    }

    public Dictionary<string, string> CustomHeaders { get; set; } = new();
}
