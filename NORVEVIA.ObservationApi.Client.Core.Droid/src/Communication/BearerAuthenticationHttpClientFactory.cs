/*
 * Builds one cached HttpClient for the backend, and each of its requests passes through a
 * token-refreshing handler on top of an Android native handler. The first GetHttpClient call
 * creates the client and the refresh handler together and applies the default headers, and later
 * calls reuse that client. ForceRefreshTokenAsync calls GetHttpClient first so that the refresh
 * handler exists before it is asked for new tokens.
 */
using System;
using System.Net.Http;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Oidc;
using Xamarin.Android.Net;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class BearerAuthenticationHttpClientFactory : NORVEVIA.ObservationApi.Client.Core.Communication.HttpClientFactoryBase
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// User whose keychain tokens the refresh handler reads and replaces.
        /// </summary>
        private readonly string _userId;

        public BearerAuthenticationHttpClientFactory(string backendUri, TimeSpan timeout, string apiKey,
            string userId)
            : base(backendUri, timeout, apiKey)
        {
            _userId = userId;
        }

        protected override void InitializeHttpClient(HttpClient httpClient)
        {
        }

        /// <summary>
        /// Assigned only when GetHttpClient builds a new client.
        /// </summary>
        protected RefreshTokenDelegatingHandler refreshTokenHandler;

        public override async System.Threading.Tasks.Task<bool> ForceRefreshTokenAsync(System.Threading.CancellationToken cancellationToken)
        {
            GetHttpClient();
            if (refreshTokenHandler == null)
            {
                return false;
            }
            return await refreshTokenHandler.RefreshTokensAsync(cancellationToken);
        }

        public override HttpClient GetHttpClient()
        {
            if (_httpClient == null)
            {
                // The socket read timeout matches the overall client timeout.
                var handler = new AndroidClientHandler {ReadTimeout = _timeout};

                refreshTokenHandler = CreateRefreshTokenDelegationHandler(handler);
                // The trailing slash keeps the backend path when relative URIs are resolved: with
                // a backend ending in /api, a request for items goes to /api/items instead of
                // replacing api.
                _httpClient = new HttpClient(refreshTokenHandler)
                {
                    Timeout = _timeout,
                    BaseAddress = new Uri($"{_backendUri}/"),
                };

                InitializeHttpClient(_httpClient);

                if (_apiKey != null)
                {
                    Log.Debug(m => m("CreateRestClient - setting API-key"));

                    _httpClient.DefaultRequestHeaders.Add(CreateRestClientConstants.HttpHeaderApiKey, _apiKey);
                }

                _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                // Sends Connection: close, so connections are not kept alive between requests.
                _httpClient.DefaultRequestHeaders.ConnectionClose = true;

                Initializer.Initialize(_httpClient);
            }
            else
            {
                // Runs on every call, for cached clients as well as new ones.
                Initializer.Initialize(_httpClient);
            }

            return _httpClient;
        }

        private RefreshTokenDelegatingHandler CreateRefreshTokenDelegationHandler(HttpMessageHandler innerHandler)
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();

            // Waits synchronously for the OIDC options, which are built from the default context's
            // settings.
            var clientOptions = OidcClientOptionsFactory.CreateOidcClientOptions(context.Settings).Result;
            var oidcClient = new IdentityModel.OidcClient.OidcClient(clientOptions);

            var handler = new RefreshTokenDelegatingHandler(oidcClient, _userId, innerHandler);
            return handler;
        }
    }
}
