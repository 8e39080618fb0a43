/*
 * Holds the names of four custom HTTP headers: the API key, the session ID, and a part index and
 * total part count for a transfer split into parts.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public static class CreateRestClientConstants
    {
        public const string HttpHeaderApiKey = "X-Api-Key";
        public const string HttpHeaderSessionId = "X-Session-Id";
        public const string HttpHeaderPartIndex = "X-Part-Index";
        public const string HttpHeaderTotalPartCount = "X-Total-Part-Count";
    }
}
