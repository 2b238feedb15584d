// Stand-in for Xamarin.Forms (not served here): Xamarin.Forms.Xaml.Extensions.LoadFromXaml, called by the generated
// InitializeComponent; builds the embedded .xaml of callingType onto the existing root instance.
using System;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }
}
