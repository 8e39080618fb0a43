using Android.Content.Res;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public class DpConverter
    {
        /// <summary>
        /// Converts a DPI value to Pixels
        /// </summary>
        /// <param name="dp">The DPI value to be converted</param>
        /// <returns>The Pixel value</returns>
        public static float DpToPixels(float dp)
        {
            // Uses the system display metrics, not an activity's, so the density is the device
            // default; at density 2.0, 16 dp becomes 32 px.
            var metrics = Resources.System.DisplayMetrics;
            return dp * metrics.Density;
        }

        /// <summary>
        /// Converts a Pixel value to DPI
        /// </summary>
        /// <param name="px">The Pixel value to be converted</param>
        /// <returns>The DPI value</returns>
        public static float PixelsToDp(float px)
        {
            // Inverse of DpToPixels; at density 3.0, 48 px becomes 16 dp.
            var metrics = Resources.System.DisplayMetrics;
            return px / metrics.Density;
        }
    }
}
