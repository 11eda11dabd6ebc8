// Stand-in for Xamarin.Essentials: the maps app, which here prints the location and navigation
// mode it would open.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[map] open {0},{1} mode {2}",
                location.Latitude, location.Longitude, options.NavigationMode));
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public enum NavigationMode
    {
        None,
        Transit
    }
}
