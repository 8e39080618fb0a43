// Stand-in for the Xamarin.FFImageLoading package: ImageService, the image loader (no memory cache).
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public partial class ImageService : IImageService
    {
        private static readonly ImageService _instance = new ImageService();

        private Configuration _config = new Configuration();

        public static IImageService Instance => _instance;

        public Configuration Config => _config;

        public bool ExitTasksEarly { get; private set; }

        public void Initialize(Configuration configuration)
        {
            _config = configuration;
        }

        public TaskParameter LoadFile(string filepath)
        {
            return new TaskParameter(_config, filepath);
        }

        /// <summary>
        /// Divides by the display density, as the loader does on Android.
        /// </summary>
        public double PixelsToDp(double px)
        {
            return px / Android.Content.Res.Resources.System.DisplayMetrics.Density;
        }

        /// <summary>
        /// Loaded images are not kept, so there is nothing to drop.
        /// </summary>
        public void InvalidateMemoryCache()
        {
        }

        public void SetPauseWork(bool pauseWork)
        {
            ExitTasksEarly = pauseWork;
        }
    }
}
