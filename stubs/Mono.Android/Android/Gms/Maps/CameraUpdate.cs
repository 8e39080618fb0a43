// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.CameraUpdate, where to move the camera.
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public sealed partial class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float? zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }

        public float? Zoom { get; }
    }
}
