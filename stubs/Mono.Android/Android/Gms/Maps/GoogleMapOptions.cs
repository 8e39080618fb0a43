// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.GoogleMapOptions.
namespace Android.Gms.Maps
{
    public sealed partial class GoogleMapOptions : Java.Lang.Object
    {
        public GoogleMapOptions()
        {
        }

        public int MapType { get; private set; } = GoogleMap.MapTypeNormal;

        public bool CompassEnabled { get; private set; } = true;

        public bool ZoomControlsEnabled { get; private set; } = true;

        public GoogleMapOptions InvokeMapType(int mapType)
        {
            MapType = mapType;
            return this;
        }

        public GoogleMapOptions InvokeCompassEnabled(bool enabled)
        {
            CompassEnabled = enabled;
            return this;
        }

        public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled)
        {
            ZoomControlsEnabled = enabled;
            return this;
        }
    }
}
