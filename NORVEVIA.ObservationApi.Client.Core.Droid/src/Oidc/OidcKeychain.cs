/*
 * Persists OIDC credentials and per-user secrets in the platform secure storage through
 * Xamarin.Essentials. The client id and secret live under fixed keys, while each user's tokens (as
 * JSON) and pin code live under keys built from a prefix plus the user id. After login,
 * SetUserTokensFromLoginResult takes the user id and name from the claims and saves the tokens.
 * Later refreshes update that same stored record through SetUserTokensFromRefreshTokenResult,
 * which expects it to exist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using IdentityModel.OidcClient;
using Xamarin.Essentials;

namespace NORVEVIA.ObservationApi.Client.Core.Oidc
{
    public static class OidcKeychain
    {
        private const string KeyClientId = "client_id";
        private const string KeySecret = "client_secret";
        /// <summary>
        /// Per-user keys are prefix plus user id, so user 42 has tokens under usertoken-42 and a
        /// pin under userpin-42.
        /// </summary>
        private const string UserTokensPrefix = "usertoken-";
        private const string UserPincodePrefix = "userpin-";

        public static async Task<string> GetClientId()
        {
            return await SecureStorage.GetAsync(KeyClientId);
        }

        public static async Task SetClientId(string clientId)
        {
            await SecureStorage.SetAsync(KeyClientId, clientId);
        }

        public static async Task<string> GetClientSecret()
        {
            return await SecureStorage.GetAsync(KeySecret);
        }

        public static async Task SetClientSecret(string secret)
        {
            await SecureStorage.SetAsync(KeySecret, secret);
        }

        public static async Task<(UserTokens, string)> SetUserTokensFromLoginResult(LoginResult loginResult)
        {
            // The claim type holding the user id comes from the default context rather than a
            // fixed name.
            var subjectIdClaimType = ObservationApiContextManager.Instance.GetDefaultContext().GetSubjectIdClaimType();

            // The null-conditional chain gives null when the result, user or claims are missing,
            // which the checks below turn into exceptions; the first claim of each type wins.
            var userId = loginResult?.User?.Claims?.FirstOrDefault(c => c.Type == subjectIdClaimType)?.Value;
            var userName = loginResult?.User?.Claims?.FirstOrDefault(c => c.Type == "name")?.Value;

            if (string.IsNullOrEmpty(userId))
            {
                throw new SubjectClaimNotFoundException($"Invalid LoginResult, claim '{subjectIdClaimType}' not found");
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new UsernameClaimNotFoundException("Invalid LoginResult, claim 'name' not found");
            }
            
            var tokens = new UserTokens
            {
                UserId = userId,
                AccessToken = loginResult.AccessToken,
                RefreshToken = loginResult.RefreshToken,
                IdentityToken = loginResult.IdentityToken
            };
            // Saved before returning, so a later GetUserTokens for the same user id finds these
            // tokens.
            await SaveUserTokens(userId, tokens);

            return (tokens, userName);
        }

        public static async Task<UserTokens> GetUserTokens(string userId)
        {
            var usertokensJson = await SecureStorage.GetAsync(GetKeyForUserTokens(userId));
            // Returns null when nothing, or an empty string, is stored for the user.
            if (string.IsNullOrEmpty(usertokensJson))
            {
                return null;
            }

            return JsonConverter.Deserialize<UserTokens>(usertokensJson);
        }

        public static bool RemoveUserTokens(string userId)
        {
            // The secure storage result reports whether an entry was actually removed.
            return SecureStorage.Remove(GetKeyForUserTokens(userId));
        }

        private static string GetKeyForUserTokens(string userId)
        {
            return UserTokensPrefix + userId;
        }

        private static string GetKeyForUserPin(string userId)
        {
            return UserPincodePrefix + userId;
        }

        public static async Task SetUserPincode(string userId, string code)
        {
            await SecureStorage.SetAsync(GetKeyForUserPin(userId), code);
        }

        internal static async Task<bool> ValidateUserPincode(string userId, string enteredCode)
        {
            // Plain string equality against the stored pin; with no pin set the stored value is
            // null, so only a null entry would match.
            return (await SecureStorage.GetAsync(GetKeyForUserPin(userId)) == enteredCode);
        }

        public static async Task SetUserTokensFromRefreshTokenResult(string userId, string accessToken, string refreshToken)
        {
            // GetUserTokens returns null when no record exists, so this needs an earlier save for
            // the same user id; only the access and refresh tokens are replaced, while the
            // identity token and user id are kept.
            var tokens = await GetUserTokens(userId);
            tokens.AccessToken = accessToken;
            tokens.RefreshToken = refreshToken;
            await SaveUserTokens(userId, tokens);
        }

        private static async Task SaveUserTokens(string userId, UserTokens userTokens)
        {
            var json = JsonConverter.Serialize(userTokens);
            await SecureStorage.SetAsync(GetKeyForUserTokens(userId), json);
        }
    }
}
