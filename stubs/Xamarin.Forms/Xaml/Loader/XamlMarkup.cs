// Stand-in for Xamarin.Forms (not served here): the parsed form of a XAML markup extension such as
// {Binding Path, Source={x:Reference Name}, StringFormat='{0:t}'}: its name and its positional/named arguments,
// each a string (quotes removed) or a nested XamlMarkup.
using System;
using System.Collections.Generic;
using System.Text;

namespace Xamarin.Forms.Xaml
{
    internal sealed class XamlMarkup
    {
        public string Name;
        public readonly List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>();

        public static XamlMarkup Parse(string text)
        {
            var i = 0;
            var markup = Parse(text, ref i);
            SkipSpaces(text, ref i);
            if (i != text.Length)
                throw new FormatException($"Unexpected text after the markup extension in \"{text}\"");
            return markup;
        }

        static XamlMarkup Parse(string s, ref int i)
        {
            SkipSpaces(s, ref i);
            Expect(s, i, '{');
            i++;
            SkipSpaces(s, ref i);
            var start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != ',' && s[i] != '}')
                i++;
            var markup = new XamlMarkup { Name = s.Substring(start, i - start) };
            while (true)
            {
                SkipSpaces(s, ref i);
                Expect(s, i, null);
                if (s[i] == '}')
                {
                    i++;
                    return markup;
                }
                if (s[i] == ',')
                {
                    i++;
                    continue;
                }
                string key = null;
                var keyEnd = i;
                while (keyEnd < s.Length && "=,}{'\"".IndexOf(s[keyEnd]) < 0)
                    keyEnd++;
                if (keyEnd < s.Length && s[keyEnd] == '=')
                {
                    key = s.Substring(i, keyEnd - i).Trim();
                    i = keyEnd + 1;
                }
                markup.Args.Add(new KeyValuePair<string, object>(key, ParseValue(s, ref i)));
            }
        }

        static object ParseValue(string s, ref int i)
        {
            SkipSpaces(s, ref i);
            Expect(s, i, null);
            if (s[i] == '{')
                return Parse(s, ref i);
            var value = new StringBuilder();
            if (s[i] == '\'' || s[i] == '"')
            {
                var quote = s[i++];
                while (i < s.Length && s[i] != quote)
                {
                    if (s[i] == '\\' && i + 1 < s.Length)
                        i++;
                    value.Append(s[i++]);
                }
                Expect(s, i, quote);
                i++;
                return value.ToString();
            }
            while (i < s.Length && s[i] != ',' && s[i] != '}')
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                    i++;
                value.Append(s[i++]);
            }
            return value.ToString().Trim();
        }

        static void SkipSpaces(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
        }

        static void Expect(string s, int i, char? c)
        {
            if (i >= s.Length || (c != null && s[i] != c))
                throw new FormatException($"Malformed markup extension \"{s}\"" + (c != null ? $": '{c}' expected at {i}" : ""));
        }
    }
}
