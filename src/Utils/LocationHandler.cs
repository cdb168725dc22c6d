using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Windows.Devices.Geolocation;

namespace LantaVia.Utils
{
    /// <summary>
    /// This class has no members.
    /// </summary>
    public class LocationHandler
    {

    }
}
