/*
 * Shows one context's to-do items in a Xamarin.Forms panel and refreshes them from external task
 * providers. The constructor renders the list once and subscribes to the context: a change of
 * bindings starts a refresh, and a change of tasks redraws the list. A refresh blocks the UI and
 * asks each binding's provider in turn, collecting results in a shared list. Once every binding
 * has answered, the fetched items are merged into the context's items and saved locally, metadata
 * is pushed, and the list is drawn again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FocusBox.Extensions;
using Xamarin.Forms;

namespace FocusBox.Controls.Dashboard {
	
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ContextDetails : global::Xamarin.Forms.StackLayout {
		/// <summary>
		/// Passed to each item control and to the feature tooltip check.
		/// </summary>
		private Grid dashboardGrid;
		private global::FocusBox.Dependencies.IFeatureManager featureManager;

        public FocusBox.ViewModel.DashboardModel Dashboard
        {
            get
            {
                return (Xamarin.Forms.Application.Current as FocusBox.App)?.AppData.Dashboard;
            }
        }

        public FocusBox.ViewModel.AppData AppData
        {
            get
            {
                return (Xamarin.Forms.Application.Current as FocusBox.App)?.AppData;
            }
        }

        public FocusBox.ViewModel.ContextModel Context { get; }

        public ContextDetails(FocusBox.ViewModel.ContextModel context, Xamarin.Forms.Grid dashboardGrid)
        {
            this.dashboardGrid = dashboardGrid;
            this.Context = context;

            this.InitializeComponent();

            RenderTodoItems();
            
            // Binding changes fetch from providers again, while task changes only redraw from data
            // already held.
            Context.TodoBindingsChanged += (sender, args) => this.RefreshTodo();
            Context.TodoTasksChanged += (sender, args) => this.RenderTodoItems();

            featureManager = Xamarin.Forms.DependencyService.Get<FocusBox.Dependencies.IFeatureManager>();
        }

        private void RenderTodoItems()
        {
            // When tasks are disabled for the current level, no visibility is touched, the two
            // buttons included.
            if (!this.AppData.CurrentLevel.EnabledTasks)
            {
                return;
            }

            if (Context.TodoBindings == null)
            {
                this.NoTodoItemsMessage.IsVisible = false;
                this.NotConnectedMessage.IsVisible = true;
                this.TodoItemsList.IsVisible = false;
            }
            else
            {
                this.NotConnectedMessage.IsVisible = false;
                this.TodoItemsList.IsVisible = true;
                this.TodoItemsList.Children.Clear();

                if (Context.TodoItems != null && Context.TodoItems.Count > 0)
                {
                    this.NoTodoItemsMessage.IsVisible = false;

                    // Reassigned for each item inside the filter. An item is kept when no binding
                    // for its provider is marked today-and-overdue, or when it is due on or before
                    // today. With such a binding for provider P, a P item due tomorrow or with no
                    // due date is dropped.
                    var IsTodayAndOverdueTasks = false;
                    // Sorting on the negated flag puts dated items first, because false sorts
                    // before true. Dated items run by earliest due date, and ties go to the newest
                    // created.
                    foreach (var todoItem in Context.TodoItems
                        .Where(x =>
                        {
                            IsTodayAndOverdueTasks = Context.TodoBindings.Any(binding => binding.IsTodayAndOverdueTasks && binding.ProviderKeyName.Equals(x.ProviderKeyName, StringComparison.CurrentCultureIgnoreCase));
                            return !IsTodayAndOverdueTasks || (x.DueDate.HasValue && x.DueDate.Value.Date <= FocusBox.ViewModel.AppData.Now.Date);
                        })
                        .OrderBy(x => !x.DueDate.HasValue)
                        .ThenBy(x => x.DueDate)
                        .ThenByDescending(x => x.CreateDate))
                    {
                        this.TodoItemsList.Children.Add(new FocusBox.Controls.Todo.TodoListItemControl(Context, todoItem, dashboardGrid));
                    }
                }
                else
                {
                    this.NoTodoItemsMessage.IsVisible = true;
                }
            }

            // Connect shows only with the not-connected message, and refresh only with the list.
            this.ConnectButton.IsVisible = this.NotConnectedMessage.IsVisible;
            this.RefreshButton.IsVisible = this.TodoItemsList.IsVisible;
        }

        /// <summary>
        /// Cleared at the start of each refresh and filled by provider callbacks as they come back.
        /// </summary>
        private List<FocusBox.Data.TodoItem> todoItemsFromProvider = new List<FocusBox.Data.TodoItem>();

        private void OnRefreshTodo(object sender, EventArgs e)
        {
            // The button needs the synchronization feature, and RefreshTodo then also checks the
            // tasks feature.
            if (!this.AppData.CheckAndShowFeatureTooltip(FocusBox.Logic.Feature.Synchronization, dashboardGrid, true))
            {
                return;
            }

            RefreshTodo();
        }

        private async void RefreshTodo()
        {
            if (this.Dashboard.IsDataLoading)
            {
                return;
            }

            if (!featureManager.FeatureIsActive(FocusBox.Logic.Feature.Tasks))
                return;

            // The finally block releases the loading block even when fetching throws.
            this.Dashboard.Page?.BlockUI(Data.BlockType.Loading);
            try
            {
                todoItemsFromProvider.Clear();
                if (Context.TodoBindings != null)
                {
                    await GetTodoItemsFromProvidersOneByOne(Context.TodoBindings.GetEnumerator());
                }
            }
            finally
            {
                this.Dashboard.Page?.UnblockUI(Data.BlockType.Loading);
            }
        }

        private async Task UpdateContextTodoItems()
        {
            // Items are matched by ExternalComparer. Local items missing from the fetched list are
            // deleted from storage, matches take the fetched values, and unmatched fetched items
            // are added. Then every item is stamped with this context's id and saved.
            var itemsToDelete = Context.TodoItems.RemoveMissing(todoItemsFromProvider, FocusBox.Data.TodoItem.ExternalComparer);
            foreach (var item in itemsToDelete)
            {
                await AppData.DeleteTodoItemLocal(item);
            }

            Context.TodoItems.UpdateValuesFrom(todoItemsFromProvider, FocusBox.Data.TodoItem.ExternalComparer, FocusBox.Data.TodoItem.CopyAction);

            Context.TodoItems.AddNew(todoItemsFromProvider, FocusBox.Data.TodoItem.ExternalComparer);

            foreach (var item in Context.TodoItems)
            {
                item.ContextId = Context.Id;
                await AppData.SaveLocal(null, null, item, null);
            }
        }

        private async Task GetTodoItemsFromProvidersOneByOne(IEnumerator<FocusBox.ViewModel.TodoBinding> taskListsCollection)
        {
            // Each call moves the enumerator on by one. The next provider is asked only from
            // inside the previous provider's callback, so requests run one after another, and the
            // merge runs once the bindings are used up.
            if (!taskListsCollection.MoveNext())
            {
                await UpdateContextTodoItems();
                AppData.PushRemoteMetaData();
                RenderTodoItems();
                return;
            }

            var todoProvider = FocusBox.Data.Todo.TodoProvider.All[taskListsCollection.Current.ProviderKeyName];
            // Today-and-overdue bindings pass today's date as the latest due date allowed, and
            // others pass null.
            DateTime? maxDueDateAllowed = taskListsCollection.Current.IsTodayAndOverdueTasks ? FocusBox.ViewModel.AppData.Now.Date : (DateTime?)null;
            // An exception is logged and not rethrown. If it happens before the callback runs, the
            // remaining bindings, the merge and the redraw are skipped for this refresh.
            try
            {
                await todoProvider.GetTasks(taskListsCollection.Current.ExternalId, async todoItems =>
                {
                    // A null result adds nothing, but the chain still moves on to the next
                    // binding.
                    if (todoItems != null)
                    {
                        todoItemsFromProvider.AddRange(todoItems);
                    }

                    await GetTodoItemsFromProvidersOneByOne(taskListsCollection);
                }, maxDueDateAllowed);
            }
            catch (Exception e)
            {
                (App.Current as App).LogError(e);
            }
        }

        private void OnConnectTodo(object sender, EventArgs e)
        {
            // Opens the page that manages this context's provider bindings.
            Navigation.PushAsync(new FocusBox.TodoBindingsPage(Context));
        }

        private void OnEdit(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new EditContextPage(Context));
        }
    }
}
