/*
 * Android drawable resource IDs as constants, refreshed through ResourceIdManager on first use.
 */
#pragma warning disable 1591

namespace FocusBox.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int pogonja = 2131230720;

			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
