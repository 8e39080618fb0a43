/*
 * Builds the OpenID Connect client options for login from the settings' authority URL, the client
 * id and secret kept in OidcKeychain, and the default context's callback scheme.
 */
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using IdentityModel.OidcClient;

namespace NORVEVIA.ObservationApi.Client.Core.Oidc
{
    public static class OidcClientOptionsFactory
    {
        public static async Task<OidcClientOptions> CreateOidcClientOptions(IObservationApiSettings settings)
        {
            // Secure storage gives null for keys never set, so both credentials must already be
            // stored for these options to carry them.
            var clientId = await OidcKeychain.GetClientId();
            var clientSecret = await OidcKeychain.GetClientSecret();
            var oidcCallbackScheme = ObservationApiContextManager.Instance.GetDefaultContext().OidcCallbackScheme;

            return new OidcClientOptions
            {
                Authority = settings.AuthorityUrl,
                ClientId = clientId,
                ClientSecret = clientSecret,
                Scope = "openid offline_access observations_api",
                ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
                RedirectUri = $"{oidcCallbackScheme}://oauth-redirect",
            };
        }
    }
}
