/*
 * Message handler that attaches one user's stored access token to each outgoing request and
 * refreshes the tokens through an OIDC client when the token is missing or the server answers 401.
 * Tokens are kept in the keychain under the user id. Each token read and the refresh itself run
 * under one semaphore, so concurrent requests see a consistent token pair and only one of them
 * spends a given refresh token. After a refresh, a request is retried at most once.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Oidc;
using IdentityModel.OidcClient;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class RefreshTokenDelegatingHandler : DelegatingHandler
    {
        private readonly OidcClient _oidcClient;
        private string _userId;

        /// <summary>
        /// Non-reentrant mutex, and no method takes it while already holding it, since a nested
        /// wait would time out and report failure.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        private bool _disposed;

        /// <summary>
        /// Maximum wait for the semaphore at each of the three lock sites; when it expires the
        /// caller gets null or false instead of an exception.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Delegating handler which handles auto-refreshing of access tokens.
        /// </summary>
        /// <param name="oidcClient">The OpenID Connect client used for refreshing access tokens.</param>
        /// <param name="userId">The id of the user whose tokens are stored in the keychain.</param>
        /// <param name="innerHandler">The optional inner message handler.</param>
        public RefreshTokenDelegatingHandler(OidcClient oidcClient, string userId, HttpMessageHandler innerHandler = null)
        {
            _oidcClient = oidcClient ?? throw new ArgumentNullException(nameof(oidcClient));

            // Whitespace-only ids are rejected too, as ArgumentNullException.
            if (userId.IsMissing())
            {
                throw new ArgumentNullException(nameof(userId));
            }
            _userId = userId;

            // Without an inner handler, one must be assigned before the first send, or
            // DelegatingHandler throws.
            if (innerHandler != null)
            {
                InnerHandler = innerHandler;
            }
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var accessToken = await GetAccessTokenAsync(cancellationToken);

            // A lock timeout also yields null here, so it leads to a refresh attempt rather than a
            // request sent without a token.
            if (accessToken.IsMissing())
            {
                if (!await RefreshTokensAsync(cancellationToken))
                {
                    // This 401 is produced locally, and nothing is sent to the server.
                    return new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized)
                    {
                        RequestMessage = request,
                    };
                }

                accessToken = await GetAccessTokenAsync(cancellationToken);
            }

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized)
            {
                return response;
            }


            // If refreshing fails, the server's 401 is returned unchanged to the caller.
            if (!await RefreshTokensAsync(cancellationToken))
            {
                return response;
            }

            // The first response is released only once a retry is certain to replace it.
            response.Dispose();

            accessToken = await GetAccessTokenAsync(cancellationToken);

            //Read content if available
            if (request.Content != null)
            {
                await request.Content?.ReadAsStringAsync();
            }

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // This is the second and final attempt, and any further 401 is returned as it is.
            return await base.SendAsync(request, cancellationToken);
        }

        protected override void Dispose(bool disposing)
        {
            // _disposed keeps the semaphore from being disposed twice, and base disposal also
            // releases the inner handler.
            if (disposing && !_disposed)
            {
                _disposed = true;
                _lock.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Tries refreshing the access token.
        /// </summary>
        /// <returns><c>true</c> if refresh was succeeded; otherwise <c>false</c>.</returns>
        public async Task<bool> RefreshTokensAsync(CancellationToken cancellationToken)
        {
            // The lock is taken and released for this read, then taken again for the refresh.
            // If another caller refreshes in between, its newly stored tokens are kept and used.
            var refreshToken = await GetRefreshTokenAsync(cancellationToken);

            if (refreshToken.IsMissing())
            {
                return false;
            }

            if (await _lock.WaitAsync(Timeout, cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    var currentRefreshToken = (await OidcKeychain.GetUserTokens(_userId))?.RefreshToken;
                    // Example: two requests both read refresh token R1. The first to get the lock
                    // exchanges it and stores R2, and the second then sees R2 != R1 and returns
                    // true without a second exchange. If the stored token has since gone missing,
                    // it returns false.
                    if (currentRefreshToken != refreshToken)
                    {
                        return !currentRefreshToken.IsMissing();
                    }

                    var result = await _oidcClient.RefreshTokenAsync(refreshToken).ConfigureAwait(false);

                    // An error result stores nothing and falls through to return false.
                    if (!result.IsError)
                    {
                        await OidcKeychain.SetUserTokensFromRefreshTokenResult(_userId, result.AccessToken, result.RefreshToken);

                        return true;
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }

            return false;
        }

        private async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            // The token pair is read fresh from the keychain on each call, and this handler caches
            // nothing.
            if (await _lock.WaitAsync(Timeout, cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    return (await OidcKeychain.GetUserTokens(_userId))?.AccessToken;
                }
                finally
                {
                    _lock.Release();
                }
            }

            return null;
        }

        private async Task<string> GetRefreshTokenAsync(CancellationToken cancellationToken)
        {
            if (await _lock.WaitAsync(Timeout, cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    return (await OidcKeychain.GetUserTokens(_userId))?.RefreshToken;
                }
                finally
                {
                    _lock.Release();
                }
            }

            return null;
        }
    }
}
