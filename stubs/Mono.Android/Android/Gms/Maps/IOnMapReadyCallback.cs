// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.IOnMapReadyCallback.
using Android.Runtime;

namespace Android.Gms.Maps
{
    public partial interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }
}
