using System;
using System.Globalization;

namespace FocusBox.Extensions
{
    public static class CultureInfoExtensions
    {
        /// <summary>
        /// Проверяет имя культуры в цепи ее родителей на схождение с заданным instance
        /// </summary>
        /// <param name="cultureInfo"></param>
        /// <param name="ethalonCultureInfo"></param>
        /// <returns>true, если имя культуры мсовпадает с заданным или имя родителя совпадает с заданным</returns>
        public static bool EqualsOrParentsEquals(this CultureInfo cultureInfo, CultureInfo ethalonCultureInfo)
        {
            // Walks the Parent chain, for example "en-US", then "en", then invariant. Recursion
            // stops at InvariantCulture, which never matches, even when the reference culture is
            // itself invariant.
            if (cultureInfo == null || ethalonCultureInfo == null)
            {
                return false;
            }
            if (cultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                return false;
            }
            if (ethalonCultureInfo.Name.Equals(cultureInfo.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else
            {
                return EqualsOrParentsEquals(cultureInfo.Parent, ethalonCultureInfo);
            }
        }

    }
}
