// Stand-in for Xamarin.Forms (not served here): the string -> value conversions of XAML attributes (the real package's
// type converters): primitives, enums (also flags "Bold,Italic"), Color names and hex, Thickness (XAML and CSS forms),
// GridLength, named font sizes, static members by name (LayoutOptions, Easing, ...), implicit operators (ImageSource).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    internal static class XamlConverter
    {
        /// <summary>
        /// Named font sizes are fixed numbers here, whereas Xamarin.Forms asks the running platform
        /// through Device.GetNamedSize, so the real sizes differ by device.
        /// </summary>
        static readonly Dictionary<string, double> NamedSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "Default", 14 }, { "Micro", 10 }, { "Small", 14 }, { "Medium", 17 }, { "Large", 22 },
            { "Body", 16 }, { "Header", 96 }, { "Title", 24 }, { "Subtitle", 16 }, { "Caption", 12 },
        };

        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            value = Unwrap(value);
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (value is string s)
                return ConvertString(s, type);
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var implicitOp = FindImplicit(target, value.GetType()) ?? FindImplicit(value.GetType(), value.GetType(), target);
            if (implicitOp != null)
                return implicitOp.Invoke(null, new[] { value });
            if (value is IConvertible && value.GetType().IsPrimitive && FindImplicit(target, typeof(double)) is MethodInfo fromDouble)
                return fromDouble.Invoke(null, new object[] { System.Convert.ToDouble(value, CultureInfo.InvariantCulture) });
            if (target.IsEnum)
                return Enum.ToObject(target, value);
            if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            if (target == typeof(string))
                return value.ToString();
            return value;
        }

        // OnPlatform<T> (and any other XAML value object with an implicit operator to its value) gives its value.
        public static object Unwrap(object value)
        {
            var type = value?.GetType();
            if (type == null || !type.IsGenericType || type.GetGenericTypeDefinition() != typeof(OnPlatform<>))
                return value;
            return type.GetMethod("op_Implicit", BindingFlags.Public | BindingFlags.Static).Invoke(null, new[] { value });
        }

        public static object ConvertString(string s, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string) || t == typeof(object))
                return s;
            var trimmed = s.Trim();
            if (t.IsEnum)
                return Enum.Parse(t, trimmed.Replace('|', ','), true);
            if (t == typeof(bool))
                return bool.Parse(trimmed);
            if (t == typeof(double) && !double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && NamedSizes.TryGetValue(trimmed, out var size))
                return size;
            if (t.IsPrimitive || t == typeof(decimal))
                return System.Convert.ChangeType(trimmed, t, CultureInfo.InvariantCulture);
            if (t == typeof(TimeSpan))
                return TimeSpan.Parse(trimmed, CultureInfo.InvariantCulture);
            if (t == typeof(DateTime))
                return DateTime.Parse(trimmed, CultureInfo.InvariantCulture);
            if (t == typeof(Uri))
                return new Uri(trimmed, UriKind.RelativeOrAbsolute);
            if (t == typeof(Color) && trimmed.StartsWith("#"))
                return ParseHexColor(trimmed);
            if (t == typeof(Thickness))
                return ParseThickness(trimmed);
            // Only the exact spelling "Auto" reaches GridLength.Auto, so "auto" in lower case
            // fails in ParseGridLength here, whereas the Xamarin.Forms converter accepts it in any
            // case.
            if (t == typeof(GridLength) && trimmed != "Auto" && trimmed != "Star")
                return ParseGridLength(trimmed);
            if (t.IsGenericType && t.GetGenericArguments()[0] == typeof(string) && t.IsAssignableFrom(typeof(List<string>)))
                return trimmed.Split(',').Select(p => p.Trim()).ToList();
            var named = StaticMember(t, trimmed);
            if (named != null)
                return named;
            var implicitOp = FindImplicit(t, typeof(string));
            if (implicitOp != null)
                return implicitOp.Invoke(null, new object[] { s });
            var converterAttribute = t.GetCustomAttribute<TypeConverterAttribute>();
            if (converterAttribute != null)
            {
                var converter = (TypeConverter)Activator.CreateInstance(Type.GetType(converterAttribute.ConverterTypeName, true));
                return converter.ConvertFromInvariantString(s);
            }
            var ctor = t.GetConstructor(new[] { typeof(string) });
            if (ctor != null)
                return ctor.Invoke(new object[] { s });
            throw new FormatException($"Cannot convert \"{s}\" into {type.FullName}");
        }

        static object StaticMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var field = type.GetField(name, flags);
            if (field != null && type.IsAssignableFrom(field.FieldType))
                return field.GetValue(null);
            var property = type.GetProperty(name, flags);
            if (property != null && type.IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0)
                return property.GetValue(null);
            return null;
        }

        static MethodInfo FindImplicit(Type declaring, Type from, Type to = null)
        {
            to = to ?? declaring;
            return declaring.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && to.IsAssignableFrom(m.ReturnType)
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
        }

        static Color ParseHexColor(string s)
        {
            var hex = s.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8)
                throw new FormatException($"Cannot convert \"{s}\" into a Color");
            var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(((argb >> 16) & 0xFF) / 255.0, ((argb >> 8) & 0xFF) / 255.0, (argb & 0xFF) / 255.0, (argb >> 24) / 255.0);
        }

        // "1", "h,v", "l,t,r,b" (XAML) and "v h", "t h b", "t r b l" (CSS, space separated), as the real converter reads them.
        static Thickness ParseThickness(string s)
        {
            if (s.Contains(","))
            {
                var p = s.Split(',').Select(Number).ToArray();
                if (p.Length == 2)
                    return new Thickness(p[0], p[1]);
                if (p.Length == 4)
                    return new Thickness(p[0], p[1], p[2], p[3]);
            }
            else if (s.Contains(" "))
            {
                var p = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
                if (p.Length == 2)
                    return new Thickness(p[1], p[0]);
                if (p.Length == 3)
                    return new Thickness(p[1], p[0], p[1], p[2]);
                if (p.Length == 4)
                    return new Thickness(p[3], p[0], p[1], p[2]);
            }
            else
                return new Thickness(Number(s));
            throw new FormatException($"Cannot convert \"{s}\" into a Thickness");
        }

        static GridLength ParseGridLength(string s)
        {
            if (s == "*")
                return new GridLength(1, GridUnitType.Star);
            if (s.EndsWith("*"))
                return new GridLength(Number(s.Substring(0, s.Length - 1)), GridUnitType.Star);
            return new GridLength(Number(s), GridUnitType.Absolute);
        }

        static double Number(string s) => double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
