using System.Net.Http;
using ReactiveUI;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	/// <summary>
	/// Stateless singleton that removes the multi-part session headers, so plain requests on a
	/// reused client don't carry stale session data.
	/// </summary>
	public class NullHttpClientInitalizer : IHttpClientInitalizer
	{
		public static readonly IHttpClientInitalizer Instance = new NullHttpClientInitalizer();

		private NullHttpClientInitalizer()
		{

		}

		public void Initialize(HttpClient httpClient)
		{
			httpClient.DefaultRequestHeaders.Remove("X-Session-Id");
			httpClient.DefaultRequestHeaders.Remove("X-Part-Index");
			httpClient.DefaultRequestHeaders.Remove("X-Total-Part-Count");
		}
	}
}
