/*
 * Shows one task as a dashboard row inside a focus context. The constructor stores the context,
 * the task and the dashboard grid, and shows a due or overdue notice for open tasks that have a
 * due date. The completion toggle asks the task provider to flip the task's done state, and saves
 * locally and pushes metadata only when the provider reports success. Tapping the task selects it
 * as the current context when no timer is set, or otherwise makes it the current item and starts a
 * focused timer. Both handlers stop early when the task feature tooltip check returns false, and
 * both read shared state from the app's AppData.
 */
using FocusBox.Controls.Timers;
using FocusBox.Controls.Tooltips;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Data.Helpers;
using FocusBox.Data.Todo;
using FocusBox.Dependencies;
using FocusBox.Helpers;
using FocusBox.Logic;
using FocusBox.Resx;
using FocusBox.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Todo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TodoListItemControl : Grid
	{
		public ContextModel FocusContext { get; }
		public TodoItem TodoItem { get; }
		public AppData AppData => (Application.Current as App)?.AppData;

		/// <summary>
		/// Passed to CheckAndShowFeatureTooltip so the feature tooltip can appear on the dashboard.
		/// </summary>
		private Grid dashboardGrid;
		private IFeatureManager featureManager;

		public TodoListItemControl(ContextModel focusContext, TodoItem todoItem, Grid dashboardGrid)
		{
			this.FocusContext = focusContext;
			this.TodoItem = todoItem;
			this.dashboardGrid = dashboardGrid;

			InitializeComponent();

			featureManager = DependencyService.Get<IFeatureManager>();
			if (todoItem.DueDate != null && !todoItem.IsCompleted)
			{
				OverdueControl.IsVisible = true;
				// Only dates are compared, so a task due earlier today still gets the due message,
				// while one due yesterday at any hour gets the overdue message.
				OverdueLabel.Text = (todoItem.DueDate?.Date < AppData.Now.Date)
					? XAMLResources.Dashboard_Overdue_Message
					: XAMLResources.Dashboard_Duedate_Message;
			}
		}

		private async void ToggleCompleted(object sender, EventArgs args)
		{
			if (!AppData.CheckAndShowFeatureTooltip(Feature.Tasks, dashboardGrid))
				return;
			if (!InternetChecker.IsInternetConnected(IssuesTextResources.Issue_Title, IssuesTextResources.NoInetConnection + " " +
				string.Format(IssuesTextResources.Todo_CantCompleteFormat_1, AppData.Now), nameof(ToggleCompleted)))
				return;

			if (TodoItem.IsRecurring && TodoItem.IsCompleted && TodoItem.ProviderKeyName.Equals("Todoist", StringComparison.InvariantCultureIgnoreCase))
			{
				App.DisplayAppInfoAlert(IssuesTextResources.NotSupported, string.Format(IssuesTextResources.Todo_CantReopen, TodoItem.ProviderKeyName), 
					AppResources.Close, nameof(ToggleCompleted));
				return;
			}

			try
			{
				AppData.Dashboard.Page.ShowBackgroundSync();

				// Captured before the call so the callback writes back the same value that was
				// sent to the provider.
				var isCompleted = !TodoItem.IsCompleted;
				await TodoProvider.SendCompleted(TodoItem, isCompleted, async isResultSuccess =>
				{
					if (isResultSuccess)
					{
						TodoItem.IsCompleted = isCompleted;
						await AppData.SaveLocal(todoItem: TodoItem);
						await AppData.PushRemoteMetaData();
					}
					else
					{
						App.DisplayAppInfoAlert(IssuesTextResources.Warning,
							string.Format(IssuesTextResources.Todo_CantCompleteFormat_1 + " " + IssuesTextResources.Todo_CantCompleteFormat_2 + TooltipControl.Support_Contacts,
							AppData.Now, TodoItem.ProviderKeyName), AppResources.Close, nameof(ToggleCompleted));
					}
				});
			}
			catch (Exception ex)
			{
				(Application.Current as App).LogError(ex);
				App.DisplayAppInfoAlert(IssuesTextResources.Warning,
					string.Format(IssuesTextResources.Todo_CantCompleteFormat_1 + " " + IssuesTextResources.Todo_CantCompleteFormat_2 + TooltipControl.Support_Contacts,
					AppData.Now, TodoItem.ProviderKeyName), AppResources.Close, nameof(ToggleCompleted));
			}
			finally
			{
				// Runs after success, failure and exceptions alike, so the sync indicator is
				// hidden in every case.
				AppData.Dashboard.Page.HideBackgroundSync();
				// The event name follows IsCompleted after the attempt, not the requested state.
				App.TraceCustomEvent(TodoItem.IsCompleted ? "CompletedTaskFromDashboard" : "UncompletedTaskFromDashboard");
			}
		}

		private async void StartContext(object sender, EventArgs e)
		{
			if (!AppData.CheckAndShowFeatureTooltip(Feature.Tasks, dashboardGrid))
				return;

			// Select the task
			if (AppData.Timer.TimerState == TimerState.NotSet)
			{
				await AppData.SetCurrentContext(FocusContext, TodoItem);
				App.TraceCustomEvent("TaskSelected");
			}
			// Start the timer
			else if (AppData.Timer.CurrentContext != null && !TodoItem.IsCompleted)
			{
				AppData.Timer.CurrentContext.CurrentTodoItem = TodoItem;
				AppData.Timer.StartTimer(TimerState.Focused, AppData.Now);
				App.TraceCustomEvent("ContextSelected");
			}
		}
	}
}
