/*
 * Searches the element and then its ancestors through Parent for the nearest BindingContext of
 * type T, returning null when none matches.
 */
namespace LantaVia.Extenstions;

public static class ViewExtensions
{
    public static T? FindAncestorBindingContext<T>(this Element element, bool skipTabViews = true) where T : class
    {
        var parentElement = element;
        // Twenty checks cover the element and its first nineteen ancestors, so a match farther up
        // returns null.
        var max = 20; 
        var count = 0; 
        while (parentElement is not null && count < max)
        {
            if (parentElement.BindingContext is T parentContext)
                return parentContext;
            
            if(skipTabViews && parentElement.GetType().Name.Contains("TabView"))
            {
                parentElement = parentElement.Parent;
                count++;
            }
            else
            {
                parentElement = parentElement.Parent;
                count++;
            }
        }

        return default;
    }
}
