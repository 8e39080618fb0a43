/*
 * Adds the service's session header, plus optional part-index and total-part-count headers, to an
 * HttpClient's default request headers, so every later request sent with that client carries them.
 * The values are fixed at construction, and Initialize can be applied to the same client again
 * without stacking duplicate values.
 */
using System.Net.Http;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class HttpClientInitalizer : IHttpClientInitalizer
    {
        private readonly string _sessionId;
        private readonly int? _partIndex;
        private readonly int? _totalPartCount;

        public HttpClientInitalizer(string sessionid)
        {
            _sessionId = sessionid;
        }

        public HttpClientInitalizer(string sessionid, int partIndex, int totalPartCount)
        {
            _sessionId = sessionid;
            _partIndex = partIndex;
            _totalPartCount = totalPartCount;
        }

        public void Initialize(HttpClient httpClient)
        {
            // Earlier values are cleared first because DefaultRequestHeaders.Add appends values,
            // so a reused client would otherwise send the old session id alongside the new one.
            RemovePreviousDefaultHeaderValues(httpClient);
            httpClient.DefaultRequestHeaders.Add(CreateRestClientConstants.HttpHeaderSessionId, _sessionId);
            // Only the three-argument constructor sets the part values, so a client set up for a
            // session alone sends no part headers.
            if (_partIndex.HasValue)
                httpClient.DefaultRequestHeaders.Add(CreateRestClientConstants.HttpHeaderPartIndex, string.Format("{0}", _partIndex));
            if (_totalPartCount.HasValue)
                httpClient.DefaultRequestHeaders.Add(CreateRestClientConstants.HttpHeaderTotalPartCount, string.Format("{0}", _totalPartCount));
        }

        private void RemovePreviousDefaultHeaderValues(HttpClient httpClient)
        {
            httpClient.DefaultRequestHeaders.Remove(CreateRestClientConstants.HttpHeaderSessionId);
            httpClient.DefaultRequestHeaders.Remove(CreateRestClientConstants.HttpHeaderPartIndex);
            httpClient.DefaultRequestHeaders.Remove(CreateRestClientConstants.HttpHeaderTotalPartCount);

        }
    }
}
