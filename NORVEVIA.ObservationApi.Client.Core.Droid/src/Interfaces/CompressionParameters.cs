/*
 * Fixed image compression settings: target height and JPEG quality.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public static class CompressionParameters
    {
        public static int DestinationHeight => 1024;

        public static int JPEGQuality => 80;
    }
}
