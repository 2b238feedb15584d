/*
 * Backs the boxes history list by wrapping the given items in an observable collection. It raises
 * NoChunks whenever that collection changes and offers delete, move-to-context and upgrade on one
 * item. Each operation changes the local store through the app's AppData first and only then
 * pushes the remote metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FocusBox.Data;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// The boxes history: its items and the operations on one of them
    /// </summary>
    public class DordaliaHistoryModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DordaliaHistoryModel(List<DordaliaItem> items)
        {
            // A null list gives an empty history, so NoChunks starts true.
            DordaliaItems = new ObservableCollection<DordaliaItem>(items ?? new List<DordaliaItem>());
            // The collection's own change events never name NoChunks, so this handler raises it on
            // every add, remove or replace.
            DordaliaItems.CollectionChanged += (sender, args) => OnPropertyChanged(nameof(NoChunks));
        }

        public ObservableCollection<DordaliaItem> DordaliaItems { get; }

        public bool NoChunks => DordaliaItems.Count == 0;

        public IEnumerable<ContextModel> FocusContexts => AppData.Dashboard.FocusContexts;

        private AppData AppData => (Application.Current as App)?.AppData;

        public async void DeleteItem(DordaliaItem item)
        {
            // The row leaves the list at once, before the store is touched; it stays removed even
            // if a later step throws.
            DordaliaItems.Remove(item);
            // Errors from the store or the push are only logged, since an async void method has no
            // caller that could catch them.
            try
            {
                await AppData.DeleteDordaliaItemLocal(item);
                AppData.Dashboard.Page?.InitLevelDependentControls();
                await AppData.PushRemoteMetaData();
            }
            catch (Exception ex)
            {
                (Application.Current as App)?.LogError(ex);
            }
        }

        public async Task MoveChunkToContext(DordaliaItem item, ContextModel context)
        {
            // Unlike DeleteItem, this and UpgradeChunk let exceptions reach the awaiting caller,
            // and the row is redrawn only after the local change succeeded.
            await AppData.MoveChunkToContextLocal(item, context);
            Refresh(item);
            await AppData.PushRemoteMetaData();
        }

        public async Task UpgradeChunk(DordaliaItem item)
        {
            await AppData.UpgradeChunkLocal(item);
            Refresh(item);
            await AppData.PushRemoteMetaData();
        }

        /// <summary>
        /// Replaces the changed item in its row so that the list shows its new values
        /// </summary>
        private void Refresh(DordaliaItem item)
        {
            // Setting an item into its own index raises a Replace change, which makes a bound list
            // redraw that row; an item not in the list is ignored.
            var index = DordaliaItems.IndexOf(item);
            if (index >= 0)
            {
                DordaliaItems[index] = item;
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
