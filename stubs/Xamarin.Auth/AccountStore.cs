// Stand-in for the Xamarin.Auth package: AccountStore, the accounts saved per service (in memory, none at start).
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Auth
{
    public partial class AccountStore
    {
        private static readonly List<KeyValuePair<string, Account>> _accounts = new List<KeyValuePair<string, Account>>();

        public static AccountStore Create()
        {
            return new AccountStore();
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (_accounts)
                return _accounts.Where(a => a.Key == serviceId).Select(a => a.Value).ToList();
        }

        /// <summary>
        /// Replaces an account of the same user name for the service.
        /// </summary>
        public void Save(Account account, string serviceId)
        {
            lock (_accounts)
            {
                _accounts.RemoveAll(a => a.Key == serviceId && a.Value.Username == account.Username);
                _accounts.Add(new KeyValuePair<string, Account>(serviceId, account));
            }
        }
    }
}
