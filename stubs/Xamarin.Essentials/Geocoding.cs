// Stand-in for Xamarin.Essentials: geocoding, looking addresses up in the addresses.json list
// shipped beside this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Geocoding
    {
        private sealed class KnownAddress
        {
            public string Address { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        /// <summary>
        /// The locations listed for the address (case and surrounding spaces ignored); none for an unknown one.
        /// </summary>
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(Geocoding).Assembly.Location), "addresses.json");
            var known = JsonConvert.DeserializeObject<List<KnownAddress>>(File.ReadAllText(path));
            var wanted = (address ?? string.Empty).Trim();
            var found = known
                .Where(a => string.Equals((a.Address ?? string.Empty).Trim(), wanted, StringComparison.OrdinalIgnoreCase))
                .Select(a => new Location(a.Latitude, a.Longitude))
                .ToList();
            return Task.FromResult<IEnumerable<Location>>(found);
        }
    }
}
