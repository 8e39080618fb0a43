/*
 * Callback that configures an HttpClient passed to it.
 */
using System.Net.Http;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface IHttpClientInitalizer
    {
        void Initialize(HttpClient httpClient);
    }
}
