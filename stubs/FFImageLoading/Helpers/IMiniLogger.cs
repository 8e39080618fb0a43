// Stand-in for the Xamarin.FFImageLoading package: IMiniLogger, where the image loader logs.
using System;

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger
    {
        void Debug(string message);

        void Error(string errorMessage);

        void Error(string errorMessage, Exception ex);
    }
}
