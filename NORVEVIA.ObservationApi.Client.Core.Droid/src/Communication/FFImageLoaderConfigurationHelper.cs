/*
 * Sets up the global FFImageLoading service with an HttpClient whose handler adds authorization
 * and API-key headers to each request, a logger that bridges to the app log, and upscaling turned
 * off.
 */
using System.Net.Http;
using FFImageLoading;
using FFImageLoading.Config;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public static class FFImageLoaderConfigurationHelper
    {
        public static void Configure()
        {
            var configuration = new Configuration()
            {
                HttpClient = new HttpClient(handler: new FFImageLoadingHttpClientHandler()),
                Logger = new FFImageLoadingLogger(),
                AllowUpscale = false
            };

            ImageService.Instance.Initialize(configuration);
        }
    }
}
