// Stand-in for Xamarin.Auth (not served here): GetUsernameAsyncFunc.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);
}
