/*
 * Mirrors the dashboard's FocusContexts collection as a column of ContextListItem views inside
 * ContextsList. Views are matched to their models by BindingContext reference. The constructor
 * subscribes to collection changes before rendering the initial items. ReorderContexts sorts the
 * models and then moves the matching views itself.
 */
using FocusBox.Resx;
using FocusBox.ViewModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContextList : Frame
    {
        /// <summary>
        /// Grid handed to every ContextListItem this list creates.
        /// </summary>
        Grid dashboardGrid;
        /// <summary>
        /// Looked up through the running App on each access, so these properties are null until the
        /// App has its AppData.
        /// </summary>
        AppData AppData => (Application.Current as App)?.AppData;
        public DashboardModel Dashboard => AppData?.Dashboard;
        public ITimerModel Timer => AppData?.Timer;
        public SettingsModel Settings => AppData?.Settings;

        public ContextList(Grid dashboardGrid)
        {
            this.dashboardGrid = dashboardGrid;
            this.InitializeComponent();

            this.Dashboard.FocusContexts.CollectionChanged += (sender, args) =>
            {
                // Only the first entry of NewItems or OldItems is handled for each Add or Remove
                // event.
                if (args.Action == NotifyCollectionChangedAction.Add)
                {
                    var context = args.NewItems[0] as ContextModel;
                    this.AddOrUpdateContext(context);
                }

                if (args.Action == NotifyCollectionChangedAction.Remove)
                {
                    var context = args.OldItems[0] as ContextModel;
                    this.RemoveContext(context);
                }

                if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    this.ContextsList.Children.Clear();
                }
            };

            RenderContexts();
        }

        public void RenderContexts()
        {
            // Skips rendering when views already exist, so a repeat call does not duplicate the
            // items.
            if (this.ContextsList.Children.Count > 0)
            {
                return;
            }
            foreach (var context in Dashboard.FocusContexts)
            {
                this.ContextsList.Children.Add(new ContextListItem(context, this.dashboardGrid));
            }
        }

        void OnCreateNewContext(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new EditContextPage(ContextModel.CreateEmpty(this.Dashboard)));
        }

        /// <summary>
        /// Sorts by Current.Dordalia, highest first. The original variable is the same collection,
        /// so IndexOf sees earlier moves. With A=1, B=3, C=2, Move(1,0) gives B,A,C, then Move(2,1)
        /// gives B,C,A.
        /// </summary>
        public void ReorderContexts()
        {
            var original = this.Dashboard.FocusContexts;
            var reordered = this.Dashboard.FocusContexts.OrderByDescending(x => x.Current.Dordalia).ToArray();

            int i = 0;
            for (; i < reordered.Length; i++)
            {
                var context = reordered[i];
                var originalIndex = original.IndexOf(context);
                if (originalIndex != i)
                {
                    // Move raises a Move event, which the constructor's handler ignores, so the
                    // matching view is moved here by hand.
                    this.Dashboard.FocusContexts.Move(originalIndex, i);
                    var child = this.ContextsList.Children.FirstOrDefault(x => x.BindingContext == context);
                    if (child != null)
                    {
                        this.ContextsList.Children.Remove(child);
                        this.ContextsList.Children.Insert(i, child);
                    }
                }
            }

            // After the loop, i equals the number of models, so any views past that position are
            // removed.
            while (this.ContextsList.Children.Count > reordered.Length)
            {
                this.ContextsList.Children.RemoveAt(i);
            }
        }

        /// <summary>
        /// Drops any view already bound to this model, then inserts a fresh one at the model's
        /// current index in the collection.
        /// </summary>
        void AddOrUpdateContext(ContextModel context)
        {
            var existing = this.ContextsList.Children.FirstOrDefault(x => x.BindingContext == context);
            if (existing != null)
            {
                this.ContextsList.Children.Remove(existing);
            }

            var index = this.Dashboard.FocusContexts.IndexOf(context);
            this.ContextsList.Children.Insert(index, new ContextListItem(context, this.dashboardGrid));
        }

        void RemoveContext(ContextModel context)
        {
            var existing = this.ContextsList.Children.FirstOrDefault(x => x.BindingContext == context);
            if (existing != null)
            {
                this.ContextsList.Children.Remove(existing);
            }
        }

        internal void UpdateContextBackground()
        {
            foreach (var child in this.ContextsList.Children)
            {
                (child as ContextListItem).UpdateScheduledContextBindings();
            }
        }
    }
}
