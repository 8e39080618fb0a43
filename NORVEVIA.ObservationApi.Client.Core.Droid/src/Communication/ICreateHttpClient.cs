/*
 * Contract for an owner of an HttpClient: it takes a settable initializer, hands out the client,
 * can force a token refresh, and must be disposed.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface ICreateHttpClient : IDisposable
    {
        IHttpClientInitalizer Initializer { get; set; }
        HttpClient GetHttpClient();
        Task<bool> ForceRefreshTokenAsync(CancellationToken cancellationToken);
    }
}
