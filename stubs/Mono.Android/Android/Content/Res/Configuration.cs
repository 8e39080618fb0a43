// Stand-in for the Android host (Mono.Android): Android.Content.Res.Configuration, the device configuration.
// The stand-in device is a landscape tablet unless the host changes Resources.System.Configuration.
namespace Android.Content.Res
{
    public partial class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration other)
        {
            if (other != null)
            {
                Orientation = other.Orientation;
                ScreenWidthDp = other.ScreenWidthDp;
                ScreenHeightDp = other.ScreenHeightDp;
                DensityDpi = other.DensityDpi;
                FontScale = other.FontScale;
                SmallestScreenWidthDp = other.SmallestScreenWidthDp;
            }
        }

        public Orientation Orientation { get; set; } = Orientation.Landscape;

        public int ScreenWidthDp { get; set; } = 1280;

        public int ScreenHeightDp { get; set; } = 800;

        public int SmallestScreenWidthDp { get; set; } = 800;

        public int DensityDpi { get; set; } = 160;

        public float FontScale { get; set; } = 1f;
    }
}
