/*
 * Base page that lays a blocking frame over its content while work runs. BlockUI adds the frame
 * once, either into the page's own grid or into a new wrapping grid, and afterwards only changes
 * the frame's BlockType. UnblockUI sets the type back to None. SaveSettings wraps the local save
 * and the remote push in a block of the given type.
 */
using System;
using System.Threading.Tasks;
using FocusBox.Controls;
using FocusBox.Data;
using FocusBox.ViewModel;
using Xamarin.Forms;

namespace FocusBox
{
    public class BasePageWithUIBlocker : ContentPage
    {
        /// <summary>
        /// Null until the first BlockUI, then reused for the page's lifetime.
        /// </summary>
        private BlockUIFrame _blockUIFrame;

        public AppData AppData => (Application.Current as App)?.AppData;

        public virtual void BlockUI(BlockType blockType)
        {
            if (_blockUIFrame == null)
            {
                _blockUIFrame = new BlockUIFrame();
                // over the page's own grid: moving the content into another would rebind all of it
                if (Content is Grid contentGrid)
                {
                    // Spans every row so the whole grid is covered; a grid with no row definitions
                    // still gets a span of 1.
                    Grid.SetRowSpan(_blockUIFrame, Math.Max(1, contentGrid.RowDefinitions.Count));
                    contentGrid.Children.Add(_blockUIFrame);
                    _blockUIFrame.BlockType = blockType;
                    return;
                }
                var content = Content;
                Content = null;
                var grid = new Grid();
                if (content != null)
                {
                    grid.Children.Add(content);
                }
                grid.Children.Add(_blockUIFrame);
                Content = grid;
            }

            _blockUIFrame.BlockType = blockType;
        }

        public virtual void UnblockUI(BlockType blockType)
        {
            // Only the type that set the block can clear it: after BlockUI(Loading), a call to
            // UnblockUI(Syncing) leaves the frame up.
            if (_blockUIFrame != null && _blockUIFrame.BlockType == blockType)
            {
                _blockUIFrame.BlockType = BlockType.None;
            }
        }

        public async Task PopPageFromNonEmptyNavigationStack()
        {
            if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopAsync();
            }
        }

        public async Task SaveSettings(BlockType blockType)
        {
            BlockUI(blockType);
            try
            {
                await AppData.UpdateSettingsLocal();
                await AppData.PushRemoteMetaData();
            }
            finally
            {
                // Runs even when a save throws, so the frame does not stay up after a failure.
                UnblockUI(blockType);
            }
        }

        protected virtual async void OnSaveSettings(object sender, EventArgs e)
        {
            // If saving throws, the pop is skipped and the page stays open.
            await SaveSettings(BlockType.Syncing);
            await PopPageFromNonEmptyNavigationStack();
        }
    }
}
