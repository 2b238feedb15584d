// Stand-in for Xamarin.Auth (not served here): Account, a user name and the token properties; Json.NET round-trips it.
using System.Collections.Generic;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account() : this(null, null)
        {
        }

        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; private set; }
    }
}
