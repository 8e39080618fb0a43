// Stand-in for the Xamarin.FFImageLoading package: Configuration, the image loader's settings.
using System.Net.Http;
using FFImageLoading.Helpers;

namespace FFImageLoading.Config
{
    public partial class Configuration
    {
        /// <summary>
        /// Used for images loaded by URL.
        /// </summary>
        public HttpClient HttpClient { get; set; }

        public IMiniLogger Logger { get; set; }

        /// <summary>
        /// Whether down-sampling may enlarge an image smaller than the target size.
        /// </summary>
        public bool AllowUpscale { get; set; }
    }
}
