// Stand-in for the Android host (Play Services maps): Android.Gms.Maps.Model.MarkerOptions, what a new marker shows.
namespace Android.Gms.Maps.Model
{
    public sealed partial class MarkerOptions : Java.Lang.Object
    {
        public MarkerOptions()
        {
        }

        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }
    }
}
