/*
 * Declares LocationHandler, an empty class with no members or behavior.
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace LantaVia.Utils
{
    public class LocationHandler
    {

    }
}
