/*
 * Adds credentials to each image download request made by the image loader. For every request it
 * reads the default context's settings and loads the current user from a short-lived database
 * context. It then attaches either a Bearer token from the OIDC keychain or a Basic header built
 * from the stored username and password, and finally adds the API-key header.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Oidc;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class FFImageLoadingHttpClientHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            ObservationApiContext context = ObservationApiContextManager.Instance.GetDefaultContext();

            IObservationApiSettings settings = context.Settings;

            string currentUserId = settings.CurrentUserId;

            User user;
            using (var dbContext = context.DbContextFactory.Create())
            {
                // The current user must exist, because its UserId keys the keychain lookups below.
                user = dbContext.GetUser(currentUserId);
            }

            // The authorization scheme is chosen per request, so a change to this setting applies
            // from the next image onward.
            if (settings.IsOidcLoginAvailable)
            {
                UserTokens userTokens = await OidcKeychain.GetUserTokens(user.UserId);

                request.Headers.Add("Authorization", $"Bearer {userTokens.AccessToken}");
            }
            else
            {
                //Important for pictures
                string password = await UserPasswordKeychain.GetPassword(user.UserId);

                string authorizationValue = BasicHttpAuthenticationHttpClientFactory.GetAuthorizationBase64String(user.Username, password);
                
                request.Headers.Add("Authorization", $"Basic {authorizationValue}");
            }

            request.Headers.Add(CreateRestClientConstants.HttpHeaderApiKey, context.Settings.ApiKey);

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
