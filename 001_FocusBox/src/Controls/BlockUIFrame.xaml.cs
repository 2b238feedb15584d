/*
 * Shows or hides a blocking overlay frame with a wait message, driven by the bindable BlockType
 * property. Setting BlockType runs a change callback that hides the cancel label and shows a
 * loading text for Loading, or shows a sync text and a tappable cancel label for Syncing, and
 * hides the frame for anything else. Tapping cancel resets BlockType to None and asks the
 * application's AppData to cancel the sync.
 */
using FocusBox.Data;
using FocusBox.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockUIFrame : Frame {
        public static readonly BindableProperty BlockTypeProperty =
      BindableProperty.Create(nameof(BlockType), typeof(BlockType),
      typeof(BlockUIFrame), propertyChanged: OnBlockTypeChanged, defaultValue: BlockType.None);

        /// <summary>
        /// Looked up on each access from the current application, giving null when that application
        /// is not an App.
        /// </summary>
        ViewModel.AppData AppData { get { return (Xamarin.Forms.Application.Current as App)?.AppData; } }

        public BlockType BlockType {
            get { return (BlockType)GetValue(BlockTypeProperty); }
            set { SetValue(BlockTypeProperty, value); }
        }

        static void OnBlockTypeChanged(BindableObject bindable, object oldValue, object newValue) {
            var blockItem = bindable as BlockUIFrame;
            var oldBlockType = (BlockType)oldValue;
            var newBlockType = (BlockType)newValue;

            // Skips all work when the value is set to what it already was.
            if (newBlockType == oldBlockType) return;

            switch (newBlockType) {
                case BlockType.Loading:
                    blockItem.CancelMessage.IsVisible = false;
                    blockItem.WaitMessage.Text = AppResources.Loading;
                    blockItem.IsVisible = true;
                    break;
                case BlockType.Syncing:
                    blockItem.CancelMessage.IsVisible = true;
                    blockItem.WaitMessage.Text = AppResources.PleaseWait + "\r\n" + AppResources.Sync_InProgress;
                    // Clearing first keeps a single tap recognizer, so entering Syncing again
                    // after None does not stack cancel commands.
                    blockItem.CancelMessage.GestureRecognizers.Clear();
                    blockItem.CancelMessage.GestureRecognizers.Add(
                        new TapGestureRecognizer()
                        { Command = new Command(blockItem.CancelSync) });
                    blockItem.IsVisible = true;
                    break;
                case BlockType.None:
                    blockItem.IsVisible = false;
                    break;
                // Any value other than Loading or Syncing hides the overlay, just like None.
                default:
                    blockItem.IsVisible = false;
                    break;
            }
        }

        void CancelSync() {
            // Setting the property runs OnBlockTypeChanged, which hides the frame before the sync
            // is cancelled.
            BlockType = BlockType.None;
            AppData.CancelSync();
        }

        public BlockUIFrame() {
            InitializeComponent();
        }
    }
}
