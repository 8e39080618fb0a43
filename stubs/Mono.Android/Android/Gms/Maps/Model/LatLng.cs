// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.Model.LatLng, a point on the map.
namespace Android.Gms.Maps.Model
{
    public sealed partial class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => "lat/lng: (" + Latitude + "," + Longitude + ")";
    }
}
