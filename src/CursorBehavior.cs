/*
 * Lets a cursor icon be attached to any MAUI visual element as a bindable property. Changing the
 * value applies it through CursorExtensions using the element's handler context; if no handler
 * exists yet, applying it waits for the first HandlerChanged event. GetCursor and SetCursor are
 * the accessors XAML and code use.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using LantaVia.Platforms.Windows;

namespace LantaVia
{
    public class CursorBehavior
    {
        public static readonly BindableProperty CursorProperty =
            BindableProperty.CreateAttached("Cursor", typeof(CursorExtensions.CursorIcon), typeof(CursorBehavior), CursorExtensions.CursorIcon.Arrow, BindingMode.TwoWay, null, CursorChanged);

        private static void CursorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Non-visual bindables and non-icon values are ignored.
            if (bindable is VisualElement visualElement && newvalue is CursorExtensions.CursorIcon cursor)
            {
                if (visualElement.Handler != null)
                    CursorExtensions.SetCustomCursor(visualElement, cursor, visualElement.Handler.MauiContext);
                else
                {
                    // Declared before assignment so the lambda can unsubscribe itself, applying
                    // the cursor only on the first handler change.
                    EventHandler handler = null;
                    handler = (s, e) =>
                    {
                        CursorExtensions.SetCustomCursor(visualElement, cursor, visualElement.Handler?.MauiContext);
                        visualElement.HandlerChanged -= handler;
                    };
                    visualElement.HandlerChanged += handler;
                }
            }
        }

        public static CursorExtensions.CursorIcon GetCursor(BindableObject view)
        {
            return (CursorExtensions.CursorIcon)view.GetValue(CursorProperty);
        }

        public static void SetCursor(BindableObject view, CursorExtensions.CursorIcon value)
        {
            view.SetValue(CursorProperty, value);
        }
    }
}
