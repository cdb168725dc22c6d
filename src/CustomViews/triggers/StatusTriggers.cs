/*
 * Declares a string attached property, StatusValue, with a null default, two-way binding by
 * default and no change callback; the Get and Set accessors let markup read and assign it.
 */
namespace LantaVia.CustomViews.triggers;

public static class StatusTriggers
{
    public static readonly BindableProperty StatusValueProperty =
        BindableProperty.CreateAttached(
            "StatusValue",
            typeof(string),
            typeof(StatusTriggers),
            null,
            BindingMode.TwoWay,
            propertyChanged: null);

    public static string GetStatusValue(BindableObject view)
    {
        return (string)view.GetValue(StatusValueProperty);
    }

    public static void SetStatusValue(BindableObject view, string value)
    {
        view.SetValue(StatusValueProperty, value);
    }
}
