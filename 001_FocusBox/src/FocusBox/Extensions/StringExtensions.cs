/*
 * Extension that returns the first half of a string, with null turned into an empty string.
 */
namespace FocusBox.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Вернуть половину строки
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string HalfString(this string source)
        {
            if (source == null)
            {
                return string.Empty;
            }
            // Integer division rounds down, so "abcde" gives "ab".
            var halfLength = source.Length / 2;
            return source.Substring(0, halfLength);
        }
    }
}
