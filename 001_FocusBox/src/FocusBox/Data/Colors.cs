/*
 * Shared, app-wide Color constants built once at type load, grouped as a base color and an Alt
 * variant for each of the focus, idle, packing, break and bad states, plus button, text and
 * background colors. Six-digit FromHex values are fully opaque.
 */
using Xamarin.Forms;

namespace FocusBox.Data
{
    public class Colors
    {
        public static readonly Color FocusColor = Color.FromHex("00B950");

        public static readonly Color IdleColor = Color.FromHex("415B65");

        public static readonly Color PackingColor = Color.FromHex("FF9100");

        public static readonly Color BreakColor = Color.FromHex("3F51B5");

        public static readonly Color BadColor = Color.FromHex("AB0A0A");

        public static readonly Color FocusColorAlt = Color.FromHex("24B87A");

        public static readonly Color IdleColorAlt = Color.FromHex("316B82");

        public static readonly Color PackingColorAlt = Color.FromHex("F3A80C");

        public static readonly Color BreakColorAlt = Color.FromHex("4F41C5");

        public static readonly Color BadColorAlt = Color.FromHex("CA032A");

        public static readonly Color DeleteButtonColor = Color.FromHex("E2E2E2");

        public static readonly Color PackingButtonColor = Color.FromHex("D81B60");

        public static readonly Color NeutralColor = Color.FromHex("CFD8DC");

        public static readonly Color PurchaseButtonColor = Color.FromHex("D25959");

        public static readonly Color ProductPriceTextColor = Color.FromHex("5AA99C");

        public static readonly Color ProductPeriodColor = Color.FromHex("263238");

        /// <summary>
        /// Color.FromRgba with int arguments scales each channel by 255, so alpha 95 gives white at
        /// about 37% opacity.
        /// </summary>
        public static readonly Color SemiTransparentWhite = Color.FromRgba(255, 255, 255, 95);

        /// <summary>
        /// Alpha 30 of 255 gives black at about 12% opacity, a faint border tint.
        /// </summary>
        public static readonly Color FrameBorderColor = Color.FromRgba(0, 0, 0, 30);

        public static readonly Color MainContrastColor = Color.White;

        public static readonly Color ChunkHistoryBackground = Color.FromRgb(235, 235, 235);

        /// <summary>
        /// Expression-bodied, so it always returns BreakColor; changing BreakColor changes the main
        /// button color too.
        /// </summary>
        public static Color MainButtonColor => BreakColor;
    }
}
