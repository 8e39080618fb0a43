using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Xamarin.Android.Net;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	public abstract class HttpClientFactoryBase : ICreateHttpClient, IDisposable
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		protected readonly string _backendUri;
		protected readonly TimeSpan _timeout;
		protected readonly string _apiKey;
		protected HttpClient _httpClient;
		private IHttpClientInitalizer _initializer;

		protected HttpClientFactoryBase(string backendUri, TimeSpan timeout, string apiKey)
		{
			_backendUri = backendUri;
			_timeout = timeout;
			_apiKey = apiKey;
		}

		public IHttpClientInitalizer Initializer
		{
			get
			{
				// Never returns null; without an assigned initializer, the null initializer strips
				// any multi-part headers left over.
				return _initializer ?? NullHttpClientInitalizer.Instance;
			}
			set
			{
				_initializer = value;
			}
		}

		/// <summary>
		/// One HttpClient is created per factory and reused; later calls only re-run the current
		/// initializer so per-part headers follow the latest Initializer.
		/// </summary>
		public virtual HttpClient GetHttpClient()
		{
			if (_httpClient != null)
			{
				this.Initializer.Initialize(_httpClient);
				return _httpClient;
			}

			// ReadTimeout and HttpClient.Timeout use the same value, so a long server-side search
			// fails on whichever limit is reached first.
			var messageHandler = new AndroidClientHandler
			{
				// connection timeout must be larger than time of search query (otherwise connection is closed by client while search is still running on the server)
				// Note: In .net HttpClient timeout is the GLOBAL timeout (see http://stackoverflow.com/a/10060773/964242)
				ReadTimeout = _timeout
			};

			_httpClient = new HttpClient(messageHandler)
			{
				Timeout = _timeout,
				BaseAddress = new Uri(string.Format("{0}/", _backendUri))
			};

			// Subclass headers such as Authorization are set before the shared headers and the
			// initializer run.
			InitializeHttpClient(_httpClient);

			if (_apiKey != null)
			{
				Log.Debug(m => m("CreateRestClient - setting API-key"));
				_httpClient.DefaultRequestHeaders.Add(CreateRestClientConstants.HttpHeaderApiKey, _apiKey);
			}

			// Set Accept header
			// based on: http://stackoverflow.com/a/16058213/964242
			_httpClient.DefaultRequestHeaders.Accept.Add(
				new MediaTypeWithQualityHeaderValue("application/json"));

			// prevent System.Net.WebException: 'The underlying connection was closed: An unexpected error occurred on a receive.'
			// when calling service again (based on follow-up to the question here: https://stackoverflow.com/a/14864146/964242)
			_httpClient.DefaultRequestHeaders.ConnectionClose = true;

			this.Initializer.Initialize(_httpClient);

			return _httpClient;
		}

		/// <summary>
		/// The client is created lazily, so it may still be null when Dispose is called.
		/// </summary>
		public void Dispose()
		{
			if (_httpClient != null)
			{
				_httpClient.Dispose();
			}
		}

		protected virtual void InitializeHttpClient(HttpClient httpClient)
		{

		}

		public virtual Task<bool> ForceRefreshTokenAsync(CancellationToken cancellationToken)
		{
			// does nothing by default
			return Task.FromResult(true);
		}
	}
}
