using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FocusBox.ViewModel;

namespace FocusBox.Data.Todo.Providers
{
    /// <summary>
    /// Debug-mode provider: one list of tasks kept in memory, no sign-in.
    /// </summary>
    public class TestTodoProvider : TodoProvider
    {
        /// <summary>
        /// Only this id returns tasks. Any other listId gives an empty result.
        /// </summary>
        private const string ListId = "test-list";

        /// <summary>
        /// Kept in memory for the life of the instance. CompleteTask and ReopenTask change these
        /// entries.
        /// </summary>
        private readonly List<TodoItem> tasks = new List<TodoItem>
        {
            new TodoItem { ExternalId = "test-task-1", Name = "Test task 1" },
            new TodoItem { ExternalId = "test-task-2", Name = "Test task 2" },
            new TodoItem { ExternalId = "test-task-3", Name = "Test task 3" }
        };

        public override string Name => "TestTodoProvider";
        public override string ImageFileName => "ic_test_todo_44.png";
        public override int ImageHeight => 44;
        public override int ImageWidth => 44;

        /// <summary>
        /// No sign-in: every OAuth endpoint is empty and IsAuthenticated is always true.
        /// </summary>
        protected override string ClientId => string.Empty;
        protected override string ClientSecret => string.Empty;
        protected override string CallbackUri => string.Empty;
        protected override string AuthorizeUri => string.Empty;
        protected override string AccessTokenUri => string.Empty;
        protected override string Scope => string.Empty;
        protected override string ListsUri => string.Empty;
        protected override string TasksUriScheme => string.Empty;
        protected override string TaskUpdateUriScheme => string.Empty;
        protected override bool IsReopenRecurringTaskEnabled => true;

        public override bool IsAuthenticated => true;

        /// <summary>
        /// Runs the continuation at once, with no authentication step.
        /// </summary>
        public override async Task<T> InvokeAuthentication<T>(Func<Task<T>> onAuthComplete)
        {
            return await onAuthComplete();
        }

        protected override Task<IEnumerable<TodoList>> GetLists(CancellationToken cancellationToken)
        {
            IEnumerable<TodoList> lists = new[] { new TodoList { ExternalId = ListId, Title = "Test list" } };
            return Task.FromResult(lists);
        }

        protected override Task<IEnumerable<TodoItem>> GetTasks(string listId, CancellationToken cancellationToken, DateTime? maxDueDate = null)
        {
            IEnumerable<TodoItem> result = tasks
                .Where(x => listId == ListId && (maxDueDate == null || x.DueDate == null || x.DueDate <= maxDueDate))
                .Select(x => new TodoItem
                {
                    ExternalId = x.ExternalId,
                    ExternalListId = ListId,
                    ProviderKeyName = Name,
                    Name = x.Name,
                    IsCompleted = x.IsCompleted,
                    CreateDate = AppData.Now
                })
                .ToList();
            return Task.FromResult(result);
        }

        protected override Task<bool> CompleteTask(TodoItem todoItem, CancellationToken cancellationToken)
        {
            return Task.FromResult(SetCompleted(todoItem, true));
        }

        protected override Task<bool> ReopenTask(TodoItem todoItem, CancellationToken cancellationToken)
        {
            return Task.FromResult(SetCompleted(todoItem, false));
        }

        /// <summary>
        /// Returns null. Completion and reopening are handled in memory by the CompleteTask and
        /// ReopenTask overrides.
        /// </summary>
        protected override OAuth2RequestAdvanced GetCompleteTaskRequest(TodoItem todoItem) => null;

        protected override OAuth2RequestAdvanced GetReopenTaskRequest(TodoItem todoItem) => null;

        /// <summary>
        /// Updates the stored entry and the passed item together. Returns false for an unknown
        /// ExternalId and leaves the passed item unchanged.
        /// </summary>
        private bool SetCompleted(TodoItem todoItem, bool isCompleted)
        {
            var task = tasks.FirstOrDefault(x => x.ExternalId == todoItem.ExternalId);
            if (task == null)
            {
                return false;
            }

            task.IsCompleted = isCompleted;
            todoItem.CompleteDate = isCompleted ? DateTime.Now : (DateTime?)null;
            if (isCompleted)
            {
                todoItem.TaskStatus = TodoTaskStatus.Completed;
            }
            else
            {
                todoItem.TaskStatus = TodoTaskStatus.NotStarted;
            }
            return true;
        }
    }
}
