/*
 * Lists error logs on a page, where tapping an entry's layout adds or removes a small label
 * showing its exception message.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FocusBox.Data;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorsPage : ContentPage
	{
		/// <summary>
		/// Null when the running application is not an App.
		/// </summary>
		public AppData AppData => Application.Current is App ? ((App)Application.Current).AppData : null;

		public DashboardModel Dashboard => Application.Current is App ? ((App)Application.Current).AppData.Dashboard : null;

		public ErrorsPage(List<ErrorLog> errors)
		{
			Title = Resx.AppResources.Errors;
			// Set before InitializeComponent, since the property raises no change notice when
			// assigned later.
			Errors = new ObservableCollection<ErrorLog>(errors);
			InitializeComponent();
		}

		public ObservableCollection<ErrorLog> Errors { get; set; }

		private void ToggleErrorMessage(object sender, System.EventArgs e)
		{
			var layout = sender as StackLayout;
			// The label's StyleId marks it, so the next tap finds and removes it.
			if (layout?.Children.FirstOrDefault(x => x.StyleId == "errorMessage") is View exMessage)
			{
				layout.Children.Remove(exMessage);
			}
			else if (layout?.BindingContext is ErrorLog dataErr)
			{
				layout.Children.Add(new Label { Text = dataErr.ExceptionMessage, FontSize = 11, StyleId = "errorMessage" });
			}
			// The cell's height changed, so it must be remeasured to show or drop the label.
			if (sender is StackLayout s && s.Parent is ViewCell cell)
				cell.ForceUpdateSize();
		}
	}
}
