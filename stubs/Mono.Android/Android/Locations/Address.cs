// Stand-in for the Android host (Mono.Android): Android.Locations.Address, what the geocoder knows of a place.
namespace Android.Locations
{
    public partial class Address : Java.Lang.Object
    {
        public Address()
        {
        }

        public string AdminArea { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string Locality { get; set; }
        public string SubLocality { get; set; }
        public string Thoroughfare { get; set; }
        public string PostalCode { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
