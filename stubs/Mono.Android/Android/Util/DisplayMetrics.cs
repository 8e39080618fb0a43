// Stand-in for the Android host (Mono.Android): Android.Util.DisplayMetrics of the stand-in screen (1280x800, mdpi).
namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// A new instance in this stub starts at 1280x800, density 1 and 160 dpi, unlike Android,
        /// whose constructor leaves every field zero.
        /// </summary>
        public DisplayMetrics()
        {
        }

        public float Density { get; set; } = 1f;

        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Medium;

        public float ScaledDensity { get; set; } = 1f;

        public int WidthPixels { get; set; } = 1280;

        public int HeightPixels { get; set; } = 800;

        public float Xdpi { get; set; } = 160f;

        public float Ydpi { get; set; } = 160f;

        public void SetTo(DisplayMetrics other)
        {
            if (other == null)
            {
                return;
            }

            Density = other.Density;
            DensityDpi = other.DensityDpi;
            ScaledDensity = other.ScaledDensity;
            WidthPixels = other.WidthPixels;
            HeightPixels = other.HeightPixels;
            Xdpi = other.Xdpi;
            Ydpi = other.Ydpi;
        }
    }
}
