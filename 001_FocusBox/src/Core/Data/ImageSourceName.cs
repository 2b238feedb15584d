/*
 * Central list of image file names used for chunk and step icons.
 */
namespace FocusBox.Data
{
	public static class ImageSourceName
	{
		public static readonly string FocusImageSource = "ic_32_w_box.png";
		public static readonly string PackingImageSource = "ic_32_w_packed.png";
		public static readonly string IdleImageSource = "ic_32_w_bin.png";
		public static readonly string BreakImageSource = "ic_32_w_cup.png";
		public static readonly string CompleteStepWhiteImageSource = "baseline_outlined_flag_white_24.png";
		public static readonly string RefuseAwardImageSource = "ic_24_w_cross.png";

		/// <summary>
		/// Static initializers run in textual order, so this must stay below
		/// RefuseAwardImageSource; moved above it, it would be null.
		/// </summary>
		public static readonly string InterruptStepImageSource = RefuseAwardImageSource;
		public static readonly string AddStepImageSource = "baseline_add_white_24.png";
		public static readonly string CompleteStepBlackImageSource = "baseline_outlined_flag_black_24.png";
	}
}
