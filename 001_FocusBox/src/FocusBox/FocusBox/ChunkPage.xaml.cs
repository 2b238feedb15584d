/*
 * Shows one chunk and lets the user delete it, upgrade it, or move it to another context chosen
 * from a picker, each only after a confirmation dialog. Every action goes through the
 * DordaliaHistoryModel passed in by the caller, then pops this page and logs a custom event. The
 * constructor fills the picker's items and records the screen view.
 */
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Resx;
using FocusBox.ViewModel;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChunkPage : ContentPage
	{
		private AppData _appData => (Application.Current as App)?.AppData;
		public DordaliaHistoryModel DordaliaHistoryModel { get; private set; }
		public DordaliaItem CurrentDordaliaItem { get; private set; }

		public ChunkPage(DordaliaItem dordaliaItem, DordaliaHistoryModel dordaliaHistoryModel)
		{
			CurrentDordaliaItem = dordaliaItem;
			DordaliaHistoryModel = dordaliaHistoryModel;
			InitializeComponent();
			Title = AppResources.Chunk_Title;
			// Leaves out the chunk's current context, matching Id case-insensitively, so the
			// picker offers only other destinations.
			ListOfContextsPicker.ItemsSource = DordaliaHistoryModel.FocusContexts.Where(x => !x.Id.Equals(dordaliaItem.ContextId, StringComparison.InvariantCultureIgnoreCase)).ToList();

			DependencyService.Get<Dependencies.IFirebase>().SetScreenView(GetType().Name);
		}

		private async void OnDeleteChunk(object sender, EventArgs e)
		{
			var confirmDelete = await App.DisplayAppConfirmAlert(AppResources.Box_Delete_Title, AppResources.Undone_operation, AppResources.Delete, AppResources.Cancel, "OnDeleteChunk");
			if (confirmDelete)
			{
				DordaliaHistoryModel.DeleteItem(CurrentDordaliaItem);
				// The page is popped only after deletion because the item it shows is gone from
				// the model.
				await Navigation.PopAsync();
				App.TraceCustomEvent("ChunkDeleted");
			}
		}

		private async void OnContextChanged(object sender, EventArgs e)
		{
			// A chunk linked to a step cannot be moved, so the user sees a warning and the model
			// is left unchanged.
			if(CurrentDordaliaItem.RelatedStep != null)
			{
				App.DisplayAppInfoAlert(IssuesTextResources.Warning, XAMLResources.Chunk_ChunkNotMovable, AppResources.GotIt, "OnContextChanged");
				return;
			}

			// The dialog shows a message only when the chunk has a related task; otherwise its
			// message is empty.
			var confirmMove = await App.DisplayAppConfirmAlert(AppResources.MoveDialog_Title, CurrentDordaliaItem.RelatedTask != null ? AppResources.MoveDialog_Message : "", AppResources.Move, AppResources.Cancel, "OnContextChanged");
			if (confirmMove)
			{
				// The sender is cast as a Picker whose items are ContextModel, matching the list
				// set in the constructor.
				var selectedContext = (sender as Picker).SelectedItem as ContextModel;
				await DordaliaHistoryModel.MoveChunkToContext(CurrentDordaliaItem, selectedContext);
				await Navigation.PopAsync();
				App.TraceCustomEvent("ChunkMoved");
			}
		}

		private async void OnUpgradeChunk(object sender, EventArgs e)
		{
			var confirmUpgrade = await App.DisplayAppConfirmAlert(AppResources.UpgradeDialog_Title, AppResources.Undone_operation, AppResources.Upgrade, AppResources.Cancel, "OnUpgradeChunk");
			if (confirmUpgrade)
			{
				// The upgrade is awaited before popping so it completes before the previous page
				// shows again.
				await DordaliaHistoryModel.UpgradeChunk(CurrentDordaliaItem);
				await Navigation.PopAsync();
				App.TraceCustomEvent("ChunkUpgraded");
			}
		}
	}
}
