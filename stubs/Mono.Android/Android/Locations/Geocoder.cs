// Stand-in for the Android host (Mono.Android): Android.Locations.Geocoder. The stand-in device has no geocoding
// service: it answers from the entries a test registers with AddStandInAddress (nearest within ~1 km); elsewhere it
// throws IOException, as Android's Geocoder does on a device without a geocoding service.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Locations
{
    public partial class Geocoder : Java.Lang.Object
    {
        private static readonly List<Address> Known = new List<Address>();

        public Geocoder(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static bool IsPresent => true;

        public static void AddStandInAddress(Address address)
        {
            lock (Known)
            {
                Known.Add(address);
            }
        }

        public static void ClearStandInAddresses()
        {
            lock (Known)
            {
                Known.Clear();
            }
        }

        public virtual IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            lock (Known)
            {
                var addresses = Known
                    .Select(a => new { a, d = Math.Abs(a.Latitude - latitude) + Math.Abs(a.Longitude - longitude) })
                    .Where(x => x.d < 0.01)
                    .OrderBy(x => x.d)
                    .Take(Math.Max(0, maxResults))
                    .Select(x => x.a)
                    .ToList();
                return addresses.Count > 0 ? addresses : throw new Java.IO.IOException("Service not Available");
            }
        }
    }
}
