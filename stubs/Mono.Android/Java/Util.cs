// Stand-in for Mono.Android (not served here): java.util.Locale; the device's locale follows the process culture.
using System.Globalization;

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		public Locale(string language, string country)
		{
			// Kept as given, unlike Java, which lowercases the language and uppercases the
			// country.
			Language = language;
			Country = country;
		}

		public static Locale Default
		{
			get
			{
				var culture = CultureInfo.CurrentUICulture;
				if (string.IsNullOrEmpty(culture.Name))
					return new Locale("en", "US");
				string[] parts = CultureInfo.CreateSpecificCulture(culture.Name).Name.Split('-');
				return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
			}
		}

		public string Language { get; }

		public string Country { get; }

		public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
	}
}
