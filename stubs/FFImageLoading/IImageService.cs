// Stand-in for the Xamarin.FFImageLoading package: IImageService, the image loader.
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }

        void Initialize(Configuration configuration);

        TaskParameter LoadFile(string filepath);

        double PixelsToDp(double px);

        void InvalidateMemoryCache();

        void SetPauseWork(bool pauseWork);
    }
}
