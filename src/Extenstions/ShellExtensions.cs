/*
 * Removes every non-null page from a Shell's navigation stack, and swaps error text that mentions
 * a connection failure for a fixed message.
 */
using System.Linq;

namespace LantaVia.Extenstions;

public static class ShellExtensions
{
    public static void ClearBackStack(this Shell shellInstance)
    {
        // ToList copies the stack first, because RemovePage changes the collection being walked.
        foreach (var page in shellInstance.Navigation.NavigationStack.ToList())
        {
            if (page != null)
                shellInstance.Navigation.RemovePage(page);
        }
    }

    public static string ModifyServerError(this string errorString)
    {
        if (errorString.Contains("msecure") || errorString.Contains("Failed to connect"))
        {
            return "Failed to connect to server. Please check your internet connection";
        }
        else
            return errorString;
    }
}
