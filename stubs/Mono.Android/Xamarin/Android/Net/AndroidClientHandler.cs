// Stand-in for the Android host (Mono.Android): Xamarin.Android.Net.AndroidClientHandler, the HTTP handler on Android's network stack.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
    /// <summary>
    /// Requests go through .NET's own HTTP stack, where HttpClient.Timeout bounds each request;
    /// ReadTimeout is kept as set.
    /// </summary>
    public partial class AndroidClientHandler : HttpClientHandler
    {
        private static int requestsInFlight;

        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromHours(24);

        /// <summary>The app's requests sent and not yet read in full. While one waits on the server no thread is
        /// busy, so the stand-in device counts these as the app's work when it waits until the app is idle.</summary>
        public static int RequestsInFlight => Volatile.Read(ref requestsInFlight);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref requestsInFlight);
            try
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                await response.Content.LoadIntoBufferAsync(cancellationToken).ConfigureAwait(false);
                return response;
            }
            finally
            {
                Interlocked.Decrement(ref requestsInFlight);
            }
        }
    }
}
