/*
 * Swaps a session-specific initializer onto an HTTP client factory for the lifetime of this
 * object, and puts the earlier initializer back on Dispose. It is meant to scope session headers
 * with a using block.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class SessionManager : System.IDisposable
    {
        private readonly ICreateHttpClient _createHttpClient;
        private readonly IHttpClientInitalizer _originalInitializer;

        public SessionManager(ICreateHttpClient createHttpClient, string sessionId)
        {
            if (createHttpClient == null)
            {
                throw new System.ArgumentNullException("createHttpClient");
            }
            _createHttpClient = createHttpClient;
            // The previous initializer is kept so that Dispose can restore it, even if that value
            // is null.
            _originalInitializer = createHttpClient.Initializer;
            _createHttpClient.Initializer = new HttpClientInitalizer(sessionId);
        }

        public void Dispose()
        {
            _createHttpClient.Initializer = _originalInitializer;
        }
    }
}
