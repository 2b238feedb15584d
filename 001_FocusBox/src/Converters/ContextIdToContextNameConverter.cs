/*
 * Shows a context's name for a bound context id by searching the focus contexts on the running
 * app's dashboard.
 */
using FocusBox.ViewModel;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class ContextIdToContextNameConverter : IValueConverter
    {
        public static string GetContextNameById(string contextId)
        {
            var appData = (Application.Current as App)?.AppData;
            // Ids compare case-insensitively; when there is no running App, no AppData or no
            // match, the result is an empty string.
            var context = appData?.Dashboard.FocusContexts.FirstOrDefault(x => string.Equals(x.Id, contextId, StringComparison.OrdinalIgnoreCase));
            return context?.Name ?? string.Empty;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetContextNameById((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
