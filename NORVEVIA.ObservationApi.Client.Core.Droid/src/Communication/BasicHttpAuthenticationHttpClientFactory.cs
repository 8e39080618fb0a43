/*
 * Builds HTTP clients that authenticate with HTTP Basic. When the base factory creates a new
 * client, it calls InitializeHttpClient, and this override sets the Authorization header from the
 * stored username and password.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	public class BasicHttpAuthenticationHttpClientFactory : HttpClientFactoryBase
	{
		private readonly string _username;
		private readonly string _password;
		public BasicHttpAuthenticationHttpClientFactory(string backendUri, TimeSpan timeout, string username, string password, string apiKey)
			: base(backendUri, timeout, apiKey)
		{
			_username = username;
			_password = password;
		}

		public string Username
		{
			get
			{
				return _username;
			}
		}

		protected override void InitializeHttpClient(HttpClient httpClient)
		{
			// based on: http://stackoverflow.com/a/21324057/964242
			var base64String = GetAuthorizationBase64String(_username, _password);
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64String);
		}

		public static string GetAuthorizationBase64String(string username, string password)
		{
			// Joins the two values with a colon and Base64-encodes the UTF-8 bytes. For example,
			// "a" and "b" become "a:b", which encodes to "YTpi".
			var cridentialsBytes = new UTF8Encoding().GetBytes(string.Format("{0}:{1}", username, password));
			return Convert.ToBase64String(cridentialsBytes);
		}
	}
}
