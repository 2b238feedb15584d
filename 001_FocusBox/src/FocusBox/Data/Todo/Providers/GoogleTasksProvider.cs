using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FocusBox.ViewModel;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace FocusBox.Data.Todo.Providers
{
    /// <summary>
    /// Google Tasks API v1.
    /// </summary>
    public class GoogleTasksProvider : TodoProvider
    {
        /// <summary>
        /// Looked up on every access, so each URI property below reads the current configuration.
        /// </summary>
        private static IConfiguration Configuration => Startup.ServiceProvider.GetService<IConfiguration>();

        public override string Name => "Google Tasks";
        public override string ImageFileName => "ic_google_tasks_44.png";
        public override int ImageHeight => 44;
        public override int ImageWidth => 44;
        public override bool UseAuthorizationHeader => true;

        protected override string ClientId => "YOUR_GOOGLE_CLIENT_ID";
        protected override string ClientSecret => "stub";
        protected override string CallbackUri => "com.quavanex.dordalia:/oauth2redirect";
        /// <summary>
        /// A missing configuration key reads as null, and null concatenated with a string leaves
        /// only the path.
        /// </summary>
        protected override string AuthorizeUri => Configuration["GoogleAuthUrl"] + "/o/oauth2/v2/auth";
        protected override string AccessTokenUri => Configuration["GoogleTokenUrl"] + "/token";
        protected override string Scope => "https://www.googleapis.com/auth/tasks";
        protected override string ListsUri => Configuration["GoogleTasksApiUrl"] + "/tasks/v1/users/@me/lists";
        protected override string TasksUriScheme => Configuration["GoogleTasksApiUrl"] + "/tasks/v1/lists/{0}/tasks";
        /// <summary>
        /// {0} is the list id and {1} the task id, so every update needs both (see the requests
        /// below).
        /// </summary>
        protected override string TaskUpdateUriScheme => Configuration["GoogleTasksApiUrl"] + "/tasks/v1/lists/{0}/tasks/{1}";
        protected override bool IsReopenRecurringTaskEnabled => true;

        protected override async Task<IEnumerable<TodoList>> GetLists(CancellationToken cancellationToken)
        {
            // The lists are in the "items" property of the response.
            var lists = await ExecuteRequestAsArray<GoogleTasks.TodoList>(PrepareRequest(ListsUri, ListsUriRequestType), cancellationToken, "items");
            return lists.Select(TodoList.FromGoogleTodoList).ToList();
        }

        protected override async Task<IEnumerable<TodoItem>> GetTasks(string listId, CancellationToken cancellationToken, DateTime? maxDueDate = null)
        {
            var request = PrepareRequest(TasksUriScheme, TasksUriRequestType, null, listId);
            var tasks = await ExecuteRequestAsArray<JObject>(request, cancellationToken, "items");
            return ConvertTodoItems(tasks, (task, id) =>
            {
                // A task without a due date gets null here. A null compared with ">" is false, so
                // such tasks are kept whatever maxDueDate is.
                var dueDate = DateTimeExtensions.ParseDate(task["due"]);
                if (maxDueDate != null && dueDate > maxDueDate)
                {
                    // A null result marks the task as filtered out.
                    return null;
                }

                return new TodoItem
                {
                    ExternalId = (string)task["id"],
                    ExternalListId = id,
                    ProviderKeyName = Name,
                    Name = (string)task["title"],
                    DueDate = dueDate,
                    IsCompleted = (string)task["status"] == "completed",
                    CreateDate = AppData.Now
                };
            }, listId);
        }

        protected override OAuth2RequestAdvanced GetCompleteTaskRequest(TodoItem todoItem)
        {
            return PrepareRequestWithContent(TaskUpdateUriScheme, TaskUpdateRequestType,
                new Dictionary<string, string> { { "status", "completed" } }, todoItem.ExternalListId, todoItem.ExternalId);
        }

        protected override OAuth2RequestAdvanced GetReopenTaskRequest(TodoItem todoItem)
        {
            // Sets the status back to "needsAction" and sends an explicit null for "completed"
            // with it.
            return PrepareRequestWithContent(TaskUpdateUriScheme, TaskUpdateRequestType,
                new Dictionary<string, string> { { "status", "needsAction" }, { "completed", null } }, todoItem.ExternalListId, todoItem.ExternalId);
        }
    }
}
