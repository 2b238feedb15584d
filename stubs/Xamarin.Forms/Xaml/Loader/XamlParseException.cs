// Stand-in for Xamarin.Forms (not served here): Xamarin.Forms.Xaml.XamlParseException, thrown by the XAML loader with the
// .xaml path, line and position of the failing node.
using System;

namespace Xamarin.Forms.Xaml
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
