/*
 * Keeps each user's password in Xamarin.Essentials SecureStorage under a key built from the user
 * id, and copies passwords over once from the Xamarin.Auth AccountStore. Save, read, remove,
 * compare and migration all build the key the same way. Migration is guarded by a settings flag:
 * once it is set, later calls return true at once without touching either store.
 */
using System.Linq;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Newtonsoft.Json.Linq;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public static class UserPasswordKeychain
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private const string PropertyPassword = "Password";
        private const string KeyPrefixUserId = "usr-";

        public static async Task SavePassword(string userId, string password)
        {
            await SecureStorage.SetAsync(GetKeyForUserId(userId), password);
        }

        public static async Task<string> GetPassword(string userId)
        {
            return await SecureStorage.GetAsync(GetKeyForUserId(userId));
        }

        public static void RemovePassword(string userId)
        {
            SecureStorage.Remove(GetKeyForUserId(userId));
        }

        /// <summary>
        /// A plain, case-sensitive equality test against whatever the store returns for this user.
        /// </summary>
        public static async Task<bool> ComparePassword(string userId, string possiblePassword)
        {
            var currentPass = await GetPassword(userId);
            return currentPass == possiblePassword;
        }

        /// <summary>
        /// The user id "42" gives the key "usr-42".
        /// </summary>
        private static string GetKeyForUserId(string userId)
        {
            return KeyPrefixUserId + userId;
        }

        public static async Task<bool> MigrateAllAccountsAsync(IObservationApiSettings settings)
        {
            if (settings.AccountStoreHasBeenMigrated)
            {
                return true;
            }

            var succeeded = true;
            try
            {
                // Only accounts registered under the application's name are migrated.
                var accountStoreAccounts = AccountStore.Create().FindAccountsForService(settings.ApplicationName);

                Log.Info(m => m("MigrateAllAccountsAsync: found {0} accounts to migrate", accountStoreAccounts.Count()));
                foreach (var account in accountStoreAccounts)
                {
                    var password = account?.Properties[PropertyPassword];
                    // Accounts without a stored password are not copied.
                    if (string.IsNullOrEmpty(password))
                    {
                        // Empty password values should theoretically not exist in securestorage, so skip it
                        continue;
                    }

                    await SecureStorage.SetAsync(GetKeyForUserId(account.Username), password);
                }
            }
            catch (System.Exception e)
            {
                Log.Error(m => m("Exception while migrating AccountStore to SecureStorage"), e);
                succeeded = false;
            }
            finally
            {
                // Set even after an exception, so a failed migration is not tried again; only the
                // false result reports it.
                settings.AccountStoreHasBeenMigrated = true;
            }

            return succeeded;
        }
    }
}
