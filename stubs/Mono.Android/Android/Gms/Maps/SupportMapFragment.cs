// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.SupportMapFragment, a fragment showing a map.
// Its view is an empty frame; GetMapAsync hands the (stand-in) map to the callback on the main thread.
using Android.OS;
using Android.Views;

namespace Android.Gms.Maps
{
    public partial class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        private GoogleMap map;

        public SupportMapFragment()
        {
        }

        public GoogleMapOptions Options { get; private set; }

        public static SupportMapFragment NewInstance()
        {
            return new SupportMapFragment { Options = new GoogleMapOptions() };
        }

        public static SupportMapFragment NewInstance(GoogleMapOptions options)
        {
            return new SupportMapFragment { Options = options ?? new GoogleMapOptions() };
        }

        /// <summary>The fragment's map (made on first use).</summary>
        public GoogleMap Map => map ?? (map = new GoogleMap(Options));

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return new Android.Widget.FrameLayout(Context);
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            var m = Map;
            Android.App.Application.PostToMainThread(() => callback.OnMapReady(m), 0);
        }
    }
}
