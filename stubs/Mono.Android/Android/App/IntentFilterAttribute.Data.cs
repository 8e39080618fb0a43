// Stand-in for the Android host (Mono.Android): the categories and data schemes of a manifest intent filter (the app's
// launcher declares the schemes of its app links); the host matches a link's scheme against DataSchemes.
namespace Android.App
{
    public sealed partial class IntentFilterAttribute
    {
        public string[] Categories { get; set; }

        public string[] DataSchemes { get; set; }
    }
}
