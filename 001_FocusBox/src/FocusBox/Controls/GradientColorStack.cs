/*
 * Stack layout holding a start and an end colour that raise property-change notifications; only
 * the start colour is applied, as a solid background.
 */
using Xamarin.Forms;

namespace FocusBox.Controls
{
	public class GradientColorStack : StackLayout
	{
		private Color _startColor;
		private Color _endColor;

		public Color StartColor
		{
			get
			{
				return _startColor;
			}
			set
			{
				_startColor = value;
				BackgroundColor = value;
				OnPropertyChanged(nameof(StartColor));
			}
		}
		public Color EndColor
		{
			get
			{
				return _endColor;
			}
			set
			{
				_endColor = value;
				OnPropertyChanged(nameof(EndColor));
			}
		}
	}
}
