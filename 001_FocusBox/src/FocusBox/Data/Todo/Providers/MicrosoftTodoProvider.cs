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
    /// Microsoft To Do through the Microsoft Graph Outlook tasks API.
    /// </summary>
    public class MicrosoftTodoProvider : TodoProvider
    {
        /// <summary>
        /// Looked up on every access, so each URI property below reads the current configuration.
        /// </summary>
        private static IConfiguration Configuration => Startup.ServiceProvider.GetService<IConfiguration>();

        public override string Name => "Microsoft Todo";
        public override string ImageFileName => "ic_microsoft_todo_44.png";
        public override int ImageHeight => 44;
        public override int ImageWidth => 44;
        public override bool UseAuthorizationHeader => true;

        protected override string ClientId => "YOUR_MICROSOFT_CLIENT_ID";
        protected override string ClientSecret => "stub";
        protected override string CallbackUri => "com.quavanex.dordalia:/oauth2redirect";
        /// <summary>
        /// Both endpoints use the "common" path.
        /// </summary>
        protected override string AuthorizeUri => Configuration["MicrosoftLoginUrl"] + "/common/oauth2/v2.0/authorize";
        protected override string AccessTokenUri => Configuration["MicrosoftLoginUrl"] + "/common/oauth2/v2.0/token";
        /// <summary>
        /// offline_access is the scope under which the token endpoint also returns a refresh token.
        /// </summary>
        protected override string Scope => "offline_access Tasks.ReadWrite";
        protected override string ListsUri => Configuration["MicrosoftGraphUrl"] + "/beta/me/outlook/taskFolders";
        protected override string TasksUriScheme => Configuration["MicrosoftGraphUrl"] + "/beta/me/outlook/taskFolders/{0}/tasks";
        /// <summary>
        /// Only one placeholder, the task id, so no list id is passed to the update requests below.
        /// </summary>
        protected override string TaskUpdateUriScheme => Configuration["MicrosoftGraphUrl"] + "/beta/me/outlook/tasks/{0}";
        protected override bool IsReopenRecurringTaskEnabled => false;

        protected override async Task<IEnumerable<TodoList>> GetLists(CancellationToken cancellationToken)
        {
            // The folders are in the "value" property of the response.
            var lists = await ExecuteRequestAsArray<MicrosoftTodo.TodoList>(PrepareRequest(ListsUri, ListsUriRequestType), cancellationToken, "value");
            return lists.Select(TodoList.FromMicrosoftTodoList).ToList();
        }

        protected override async Task<IEnumerable<TodoItem>> GetTasks(string listId, CancellationToken cancellationToken, DateTime? maxDueDate = null)
        {
            var request = PrepareRequest(TasksUriScheme, TasksUriRequestType, null, listId);
            var tasks = await ExecuteRequestAsArray<JObject>(request, cancellationToken, "value");
            return ConvertTodoItems(tasks, (task, id) =>
            {
                // SelectToken returns null when dueDateTime or dateTime is missing. The task then
                // has no due date and is kept by the check below.
                var dueDate = DateTimeExtensions.ParseDate(task.SelectToken("dueDateTime.dateTime"));
                if (maxDueDate != null && dueDate > maxDueDate)
                {
                    return null;
                }

                // IsRecurring needs both checks because a "recurrence" present as JSON null is a
                // JToken, not a C# null. Only a real value counts as recurring.
                return new TodoItem
                {
                    ExternalId = (string)task["id"],
                    ExternalListId = id,
                    ProviderKeyName = Name,
                    Name = (string)task["subject"],
                    DueDate = dueDate,
                    IsCompleted = (string)task["status"] == "completed",
                    IsRecurring = task["recurrence"] != null && task["recurrence"].Type != JTokenType.Null,
                    CreateDate = AppData.Now
                };
            }, listId);
        }

        protected override OAuth2RequestAdvanced GetCompleteTaskRequest(TodoItem todoItem)
        {
            return PrepareRequestWithContent(TaskUpdateUriScheme, TaskUpdateRequestType,
                new Dictionary<string, string> { { "status", "completed" } }, todoItem.ExternalId);
        }

        protected override OAuth2RequestAdvanced GetReopenTaskRequest(TodoItem todoItem)
        {
            // "notStarted" is the status this API uses for an open task.
            return PrepareRequestWithContent(TaskUpdateUriScheme, TaskUpdateRequestType,
                new Dictionary<string, string> { { "status", "notStarted" } }, todoItem.ExternalId);
        }
    }
}
