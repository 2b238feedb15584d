// Stand-in for Xamarin.Forms (not served here): value types (Color, Thickness, LayoutOptions, GridLength), enums,
// Easing and event argument types.
using System;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
	/// <summary>
	/// Value types and event argument classes follow Xamarin.Forms, but Color carries only a subset
	/// of the real named colours. Parse looks names up by reflection on these fields, so a real
	/// name missing from this list, such as AliceBlue, is not found and throws a FormatException
	/// unless it happens to read as hex.
	/// </summary>
	public struct Color : IEquatable<Color>
	{
		readonly bool _isDefault;

		public Color(double r, double g, double b, double a)
		{
			_isDefault = false;
			R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
		}

		public Color(double r, double g, double b) : this(r, g, b, 1) { }
		public Color(double value) : this(value, value, value, 1) { }

		Color(bool isDefault)
		{
			_isDefault = isDefault;
			R = G = B = A = -1;
		}

		static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }
		public bool IsDefault => _isDefault;

		public static Color Default => new Color(true);

		public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
		public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
		public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
		public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
		static Color FromUint(uint argb) => FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24));

		public static Color FromHex(string hex)
		{
			if (string.IsNullOrEmpty(hex))
				return Default;
			hex = hex.Trim().TrimStart('#');
			if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
				return Default;
			switch (hex.Length)
			{
				case 3: return FromRgb((int)(v >> 8 & 0xf) * 17, (int)(v >> 4 & 0xf) * 17, (int)(v & 0xf) * 17);
				case 4: return FromRgba((int)(v >> 8 & 0xf) * 17, (int)(v >> 4 & 0xf) * 17, (int)(v & 0xf) * 17, (int)(v >> 12 & 0xf) * 17);
				case 6: return FromRgb((int)(v >> 16 & 0xff), (int)(v >> 8 & 0xff), (int)(v & 0xff));
				case 8: return FromUint(v);
				default: return Default;
			}
		}

		// Named colour ("Red", "Color.Red") or hex ("#RRGGBB" ...).
		internal static Color Parse(string s)
		{
			s = s.Trim();
			if (s.StartsWith("#"))
				return FromHex(s);
			if (s.StartsWith("Color."))
				s = s.Substring(6);
			var f = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (f != null)
				return (Color)f.GetValue(null);
			if (s.Equals("Default", StringComparison.OrdinalIgnoreCase))
				return Default;
			var h = FromHex(s);
			if (h.IsDefault)
				throw new FormatException($"Cannot convert \"{s}\" into Color");
			return h;
		}

		public bool Equals(Color other) => _isDefault == other._isDefault && R == other.R && G == other.G && B == other.B && A == other.A;
		public override bool Equals(object obj) => obj is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(_isDefault, R, G, B, A);
		public static bool operator ==(Color a, Color b) => a.Equals(b);
		public static bool operator !=(Color a, Color b) => !a.Equals(b);
		public override string ToString() => _isDefault ? "Default" : $"[Color: A={A}, R={R}, G={G}, B={B}]";

		public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
		public static readonly Color Black = FromRgb(0, 0, 0);
		public static readonly Color White = FromRgb(255, 255, 255);
		public static readonly Color Red = FromRgb(255, 0, 0);
		public static readonly Color Green = FromRgb(0, 128, 0);
		public static readonly Color Blue = FromRgb(0, 0, 255);
		public static readonly Color Gray = FromRgb(128, 128, 128);
		public static readonly Color LightGray = FromRgb(211, 211, 211);
		public static readonly Color DarkGray = FromRgb(169, 169, 169);
		public static readonly Color DimGray = FromRgb(105, 105, 105);
		public static readonly Color Silver = FromRgb(192, 192, 192);
		public static readonly Color WhiteSmoke = FromRgb(245, 245, 245);
		public static readonly Color Yellow = FromRgb(255, 255, 0);
		public static readonly Color Orange = FromRgb(255, 165, 0);
		public static readonly Color OrangeRed = FromRgb(255, 69, 0);
		public static readonly Color Gold = FromRgb(255, 215, 0);
		public static readonly Color Purple = FromRgb(128, 0, 128);
		public static readonly Color Pink = FromRgb(255, 192, 203);
		public static readonly Color Brown = FromRgb(165, 42, 42);
		public static readonly Color Navy = FromRgb(0, 0, 128);
		public static readonly Color Teal = FromRgb(0, 128, 128);
		public static readonly Color Aqua = FromRgb(0, 255, 255);
		public static readonly Color Cyan = FromRgb(0, 255, 255);
		public static readonly Color Fuchsia = FromRgb(255, 0, 255);
		public static readonly Color Magenta = FromRgb(255, 0, 255);
		public static readonly Color Lime = FromRgb(0, 255, 0);
		public static readonly Color LightGreen = FromRgb(144, 238, 144);
		public static readonly Color DarkGreen = FromRgb(0, 100, 0);
		public static readonly Color LightBlue = FromRgb(173, 216, 230);
		public static readonly Color DarkBlue = FromRgb(0, 0, 139);
		public static readonly Color DarkRed = FromRgb(139, 0, 0);
		public static readonly Color Maroon = FromRgb(128, 0, 0);
		public static readonly Color Olive = FromRgb(128, 128, 0);
	}

	public struct Thickness : IEquatable<Thickness>
	{
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }

		public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

		// "1", "h,v", "l,t,r,b"; space-separated values are in CSS order ("v h", "t h b", "t r b l").
		internal static Thickness Parse(string s)
		{
			double d(string x) => double.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture);
			bool css = !s.Contains(",");
			var p = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (p.Length)
			{
				case 1: return new Thickness(d(p[0]));
				case 2: return css ? new Thickness(d(p[1]), d(p[0])) : new Thickness(d(p[0]), d(p[1]));
				case 3: return new Thickness(d(p[1]), d(p[0]), d(p[1]), d(p[2]));
				case 4: return css ? new Thickness(d(p[3]), d(p[0]), d(p[1]), d(p[2])) : new Thickness(d(p[0]), d(p[1]), d(p[2]), d(p[3]));
			}
			throw new FormatException($"Cannot convert \"{s}\" into Thickness");
		}

		public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
		public override bool Equals(object obj) => obj is Thickness t && Equals(t);
		public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
		public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
		public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
		public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
	}

	public enum LayoutAlignment { Start, Center, End, Fill }

	public struct LayoutOptions : IEquatable<LayoutOptions>
	{
		public LayoutOptions(LayoutAlignment alignment, bool expands)
		{
			Alignment = alignment;
			Expands = expands;
		}

		public LayoutAlignment Alignment { get; set; }
		public bool Expands { get; set; }

		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

		public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
		public override bool Equals(object obj) => obj is LayoutOptions o && Equals(o);
		public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
		public static bool operator ==(LayoutOptions a, LayoutOptions b) => a.Equals(b);
		public static bool operator !=(LayoutOptions a, LayoutOptions b) => !a.Equals(b);
	}

	public enum GridUnitType { Absolute, Star, Auto }

	public struct GridLength : IEquatable<GridLength>
	{
		public GridLength(double value) : this(value, GridUnitType.Absolute) { }

		/// <summary>
		/// This stub does not check value; the real GridLength constructor throws ArgumentException
		/// for a negative or NaN value.
		/// </summary>
		public GridLength(double value, GridUnitType type)
		{
			Value = value;
			GridUnitType = type;
		}

		public double Value { get; }
		public GridUnitType GridUnitType { get; }
		public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
		public bool IsAuto => GridUnitType == GridUnitType.Auto;
		public bool IsStar => GridUnitType == GridUnitType.Star;

		public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
		public static GridLength Star => new GridLength(1, GridUnitType.Star);

		public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

		internal static GridLength Parse(string s)
		{
			s = s.Trim();
			if (s.Equals("auto", StringComparison.OrdinalIgnoreCase))
				return Auto;
			if (s.EndsWith("*"))
				return s.Length == 1 ? Star : new GridLength(double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
			return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
		}

		public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
		public override bool Equals(object obj) => obj is GridLength g && Equals(g);
		public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
		public override string ToString() => $"{Value}.{GridUnitType}";
	}

	public enum StackOrientation { Vertical, Horizontal }
	public enum ScrollBarVisibility { Default, Always, Never }
	public enum TextAlignment { Start, Center, End }
	public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
	[Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
	[Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
	[Flags] public enum SwipeDirection { Right = 1, Left = 2, Up = 4, Down = 8 }
	public enum DependencyFetchTarget { GlobalInstance, NewInstance }

	/// <summary>
	/// Only Linear, SinIn, SinInOut, SpringIn and SpringOut exist in this stub; the real Easing
	/// also offers others, such as CubicIn and BounceOut.
	/// </summary>
	public class Easing
	{
		readonly Func<double, double> _easingFunc;

		public Easing(Func<double, double> easingFunc) { _easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc)); }

		public double Ease(double v) => _easingFunc(v);

		public static implicit operator Easing(Func<double, double> func) => func == null ? null : new Easing(func);

		public static readonly Easing Linear = new Easing(x => x);
		public static readonly Easing SinIn = new Easing(x => 1.0f - Math.Cos(x * Math.PI * 0.5f));
		public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2.0f + 0.5f);
		public static readonly Easing SpringIn = new Easing(x => x * x * ((1.70158f + 1) * x - 1.70158f));
		public static readonly Easing SpringOut = new Easing(x => (x - 1) * (x - 1) * ((1.70158f + 1) * (x - 1) + 1.70158f) + 1);
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
		public string OldTextValue { get; }
		public string NewTextValue { get; }
	}

	public class ToggledEventArgs : EventArgs
	{
		public ToggledEventArgs(bool value) { Value = value; }
		public bool Value { get; }
	}

	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
		public double OldValue { get; }
		public double NewValue { get; }
	}

	public class ScrolledEventArgs : EventArgs
	{
		public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
		public double ScrollX { get; }
		public double ScrollY { get; }
	}

	public class TappedEventArgs : EventArgs
	{
		public TappedEventArgs(object parameter) { Parameter = parameter; }
		public object Parameter { get; }
	}

	public class SwipedEventArgs : EventArgs
	{
		public SwipedEventArgs(object parameter, SwipeDirection direction) { Parameter = parameter; Direction = direction; }
		public object Parameter { get; }
		public SwipeDirection Direction { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public ContentPropertyAttribute(string name) { Name = name; }
		public string Name { get; }
	}
}
