// Stand-in for the Xamarin.Auth package: Account, a user name with its stored properties.
using System.Collections.Generic;

namespace Xamarin.Auth
{
    public partial class Account
    {
        public Account()
            : this(string.Empty)
        {
        }

        public Account(string username)
        {
            Username = username;
            Properties = new Dictionary<string, string>();
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; }
    }
}
