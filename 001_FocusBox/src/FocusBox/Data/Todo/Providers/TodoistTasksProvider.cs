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
    /// Todoist REST API v2.
    /// </summary>
    public class TodoistTasksProvider : TodoProvider
    {
        private static IConfiguration Configuration => Startup.ServiceProvider.GetService<IConfiguration>();

        public override string Name => "Todoist";
        public override string ImageFileName => "ic_todoist_44.png";
        public override int ImageHeight => 44;
        public override int ImageWidth => 44;
        public override bool UseAuthorizationHeader => true;

        protected override string ClientId => "YOUR_TODOIST_CLIENT_ID";
        protected override string ClientSecret => "stub";
        protected override string CallbackUri => "com.quavanex.dordalia:/oauth2redirect";
        protected override string AuthorizeUri => Configuration["TodoistAuthUrl"] + "/oauth/authorize";
        protected override string AccessTokenUri => Configuration["TodoistAuthUrl"] + "/oauth/access_token";
        protected override string Scope => "data:read_write";
        protected override string ListsUri => Configuration["TodoistApiUrl"] + "/rest/v2/projects";
        /// <summary>
        /// The project id goes in the query string, not the path.
        /// </summary>
        protected override string TasksUriScheme => Configuration["TodoistApiUrl"] + "/rest/v2/tasks?project_id={0}";
        /// <summary>
        /// Overridden to POST, which the close and reopen action paths below are sent with.
        /// </summary>
        protected override string TaskUpdateRequestType => "POST";
        /// <summary>
        /// {0} is the task id and {1} the action, e.g. task 123 closes via
        /// ".../rest/v2/tasks/123/close".
        /// </summary>
        protected override string TaskUpdateUriScheme => Configuration["TodoistApiUrl"] + "/rest/v2/tasks/{0}/{1}";
        protected override bool IsReopenRecurringTaskEnabled => false;

        protected override async Task<IEnumerable<TodoList>> GetLists(CancellationToken cancellationToken)
        {
            // No property name is given: the projects come back as a bare JSON array.
            var lists = await ExecuteRequestAsArray<TodoistTodo.TodoList>(PrepareRequest(ListsUri, ListsUriRequestType), cancellationToken);
            return lists.Select(TodoList.FromTodoistTodoList).ToList();
        }

        protected override async Task<IEnumerable<TodoItem>> GetTasks(string listId, CancellationToken cancellationToken, DateTime? maxDueDate = null)
        {
            var request = PrepareRequest(TasksUriScheme, TasksUriRequestType, null, listId);
            var tasks = await ExecuteRequestAsArray<JObject>(request, cancellationToken);
            return ConvertTodoItems(tasks, (task, id) =>
            {
                // Tasks without a "due" object get null here and are kept by the filter below.
                var dueDate = DateTimeExtensions.ParseDate(task.SelectToken("due.date"));
                if (maxDueDate != null && dueDate > maxDueDate)
                {
                    return null;
                }

                // The (bool?) casts turn a missing or JSON-null "is_completed" or
                // "due.is_recurring" into false.
                return new TodoItem
                {
                    ExternalId = (string)task["id"],
                    ExternalListId = id,
                    ProviderKeyName = Name,
                    Name = (string)task["content"],
                    DueDate = dueDate,
                    IsCompleted = (bool?)task["is_completed"] == true,
                    IsRecurring = (bool?)task.SelectToken("due.is_recurring") == true,
                    CreateDate = AppData.Now
                };
            }, listId);
        }

        protected override OAuth2RequestAdvanced GetCompleteTaskRequest(TodoItem todoItem)
        {
            // No body: the action is carried by the URI alone.
            return PrepareRequest(TaskUpdateUriScheme, TaskUpdateRequestType, null, todoItem.ExternalId, "close");
        }

        protected override OAuth2RequestAdvanced GetReopenTaskRequest(TodoItem todoItem)
        {
            return PrepareRequest(TaskUpdateUriScheme, TaskUpdateRequestType, null, todoItem.ExternalId, "reopen");
        }
    }
}
