// Stand-in for the Android host (Mono.Android): Xamarin.Android.Net.AndroidClientHandler, the HTTP handler on Android's network stack.
using System;
using System.Net.Http;

namespace Xamarin.Android.Net
{
    /// <summary>
    /// Requests go through .NET's own HTTP stack, where HttpClient.Timeout bounds each request;
    /// ReadTimeout is kept as set.
    /// </summary>
    public partial class AndroidClientHandler : HttpClientHandler
    {
        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromHours(24);
    }
}
