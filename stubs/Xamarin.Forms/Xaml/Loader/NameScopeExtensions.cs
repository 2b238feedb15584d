// Stand-in for Xamarin.Forms (not served here): Xamarin.Forms.NameScopeExtensions.FindByName, used by the generated
// InitializeComponent to fill the x:Name fields; searches the name scope of the element or of its nearest parent.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null)
                    return (T)scope.FindByName(name);
            }
            return default(T);
        }
    }
}
