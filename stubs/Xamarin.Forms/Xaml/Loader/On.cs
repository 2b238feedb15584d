// Stand-in for Xamarin.Forms (not served here): Xamarin.Forms.On, one platform entry of an OnPlatform<T> element.
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }
}
