/*
 * Token set for one user, stored as JSON in secure storage by OidcKeychain.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Oidc
{
    public class UserTokens
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdentityToken { get; set; }
        public string UserId { get; set; }
    }
}
