using System.Reflection;
using Microsoft.UI;
using Microsoft.UI.Xaml;

namespace LantaVia.Extenstions;

/// <summary>
/// Extension for Changing Cursor in a Windows application
/// </summary>
public static class ButtonExtensions
{
    /// <summary>
    /// ProtectedCursor is not public on UIElement, so it is set through reflection, and NonPublic
    /// must stay in the binding flags.
    /// </summary>
    public static void ChangeCursor(this UIElement uiElement, Microsoft.UI.Input.InputCursor cursor)
    {
        typeof(UIElement).InvokeMember("ProtectedCursor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty,
            null, uiElement, [cursor]);
    }
}
