// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.Model.Marker, a marker placed on the map.
namespace Android.Gms.Maps.Model
{
    public sealed partial class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options?.Position;
            Title = options?.Title;
            Snippet = options?.Snippet;
        }

        public LatLng Position { get; set; }

        public string Title { get; set; }

        public string Snippet { get; set; }

        public bool Removed { get; private set; }

        public void Remove()
        {
            Removed = true;
        }
    }
}
