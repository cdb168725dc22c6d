#if WINDOWS
using LantaVia.Extenstions;
using Microsoft.UI.Input;
#endif

namespace LantaVia.Platforms.Windows;

/// <summary>
/// Sets the mouse cursor shown over a view. Only the Windows head has a cursor to set; its native
/// view gets the matching system cursor.
/// </summary>
public static class CursorExtensions
{
    public enum CursorIcon
    {
        Arrow,
        Hand,
        IBeam,
        Wait
    }

    public static void SetCustomCursor(VisualElement visualElement, CursorIcon cursor, IMauiContext? mauiContext)
    {
#if WINDOWS
        if (visualElement.Handler?.PlatformView is Microsoft.UI.Xaml.UIElement view)
            view.ChangeCursor(InputSystemCursor.Create(cursor switch
            {
                CursorIcon.Hand => InputSystemCursorShape.Hand,
                CursorIcon.IBeam => InputSystemCursorShape.IBeam,
                CursorIcon.Wait => InputSystemCursorShape.Wait,
                _ => InputSystemCursorShape.Arrow
            }));
#endif
    }
}
