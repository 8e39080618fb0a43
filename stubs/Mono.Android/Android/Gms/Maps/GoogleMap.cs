// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.GoogleMap. Draws nothing; keeps the markers,
// the camera target/zoom and the settings so the host can show them.
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public sealed partial class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNone = 0;
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;
        public const int MapTypeTerrain = 3;
        public const int MapTypeHybrid = 4;

        private readonly List<Marker> markers = new List<Marker>();

        internal GoogleMap(GoogleMapOptions options)
        {
            MapType = options?.MapType ?? MapTypeNormal;
        }

        public int MapType { get; set; }

        /// <summary>
        /// Only stores the flag here; the real setter throws SecurityException when location
        /// permission is not granted.
        /// </summary>
        public bool MyLocationEnabled { get; set; }

        public LatLng CameraTarget { get; private set; }

        public float CameraZoom { get; private set; } = 2f;

        /// <summary>The markers on the map (a copy).</summary>
        public IReadOnlyList<Marker> Markers => markers.FindAll(m => !m.Removed);

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            markers.Add(marker);
            return marker;
        }

        public void Clear()
        {
            markers.Clear();
        }

        public void MoveCamera(CameraUpdate update)
        {
            Apply(update);
        }

        public void AnimateCamera(CameraUpdate update)
        {
            // Sets the camera at once, exactly as MoveCamera does; the real AnimateCamera moves it
            // gradually over a duration.
            Apply(update);
        }

        private void Apply(CameraUpdate update)
        {
            if (update == null)
            {
                return;
            }

            if (update.Target != null)
            {
                CameraTarget = update.Target;
            }

            if (update.Zoom.HasValue)
            {
                CameraZoom = update.Zoom.Value;
            }
        }
    }
}
