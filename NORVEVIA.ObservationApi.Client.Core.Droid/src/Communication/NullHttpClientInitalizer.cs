/*
 * This is the default initializer when none is set. It removes the multi-part session id, part
 * index and total part count headers, so a reused client stops sending a finished session's
 * metadata.
 */
using System.Net.Http;
using ReactiveUI;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	public class NullHttpClientInitalizer : IHttpClientInitalizer
	{
		public static readonly IHttpClientInitalizer Instance = new NullHttpClientInitalizer();

		private NullHttpClientInitalizer()
		{

		}

		public void Initialize(HttpClient httpClient)
		{
			httpClient.DefaultRequestHeaders.Remove(CreateRestClientConstants.HttpHeaderSessionId);
			httpClient.DefaultRequestHeaders.Remove(CreateRestClientConstants.HttpHeaderPartIndex);
			httpClient.DefaultRequestHeaders.Remove(CreateRestClientConstants.HttpHeaderTotalPartCount);
		}
	}
}
