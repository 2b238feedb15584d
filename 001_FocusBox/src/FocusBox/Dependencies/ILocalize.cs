/*
 * Sets the locale and resolves the platform culture or a named culture, falling back to a default.
 */
using System.Globalization;

namespace FocusBox.Dependencies
{
    public interface ILocalize
    {
        void SetLocale(CultureInfo ci);

        CultureInfo GetPlatformCultureOrDefaultCultureInfo();

        CultureInfo GetCultureInfoOrDefaultCultureInfo(string name);
    }
}
