// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.CameraUpdateFactory.
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public sealed partial class CameraUpdateFactory : Java.Lang.Object
    {
        private CameraUpdateFactory()
        {
        }

        public static CameraUpdate NewLatLng(LatLng latLng)
        {
            return new CameraUpdate(latLng, null);
        }

        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom)
        {
            return new CameraUpdate(latLng, zoom);
        }

        public static CameraUpdate ZoomTo(float zoom)
        {
            return new CameraUpdate(null, zoom);
        }
    }
}
