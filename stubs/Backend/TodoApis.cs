// Stand-in for the servers FocusBox calls: the todo providers (Google Tasks, Microsoft To Do through Microsoft Graph,
// Todoist) with their OAuth endpoints. Sign-in is plain: the authorize page redirects at once to redirect_uri with a
// code for the user named by login_hint (default "user"). A user's lists and tasks are the ones put there on the
// provider's own site: POST /site/<google|microsoft|todoist>/tasks (form: list, title, due yyyy-mm-dd, login_hint).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    internal static class TodoApis
    {
        public static void Map(WebApplication app, State state)
        {
            MapOAuth(app, state, "google", "/o/oauth2/v2/auth", "/token");
            MapOAuth(app, state, "microsoft", "/common/oauth2/v2.0/authorize", "/common/oauth2/v2.0/token");
            MapOAuth(app, state, "todoist", "/oauth/authorize", "/oauth/access_token");

            app.MapPost("/site/{provider}/tasks", async (HttpContext http, string provider) =>
            {
                var form = await http.Request.ReadFormAsync();
                var due = (string)form["due"];
                var dueDate = DateTime.MinValue;
                if (!new[] { "google", "microsoft", "todoist" }.Contains(provider) || string.IsNullOrEmpty(form["list"]) || string.IsNullOrEmpty(form["title"])
                    || !string.IsNullOrEmpty(due) && !DateTime.TryParseExact(due, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dueDate))
                {
                    return Results.BadRequest();
                }
                lock (state)
                {
                    var user = provider + "|" + (string.IsNullOrEmpty(form["login_hint"]) ? "user" : (string)form["login_hint"]);
                    if (!state.TodoTasks.TryGetValue(user, out var tasks))
                    {
                        state.TodoTasks[user] = tasks = new List<TodoTask>();
                    }
                    var task = new TodoTask
                    {
                        Id = State.NewToken(),
                        ListId = tasks.FirstOrDefault(t => t.ListName == form["list"])?.ListId ?? State.NewToken(),
                        ListName = form["list"],
                        Title = form["title"],
                        Due = string.IsNullOrEmpty(due) ? null : dueDate,
                    };
                    tasks.Add(task);
                    state.Save();
                    return MobileBackend.Json(new JsonObject { ["id"] = task.Id, ["list_id"] = task.ListId }, StatusCodes.Status201Created);
                }
            });

            app.MapGet("/tasks/v1/users/@me/lists", (HttpContext http) => WithTasks(state, http, "google", tasks =>
                MobileBackend.Json(new JsonObject { ["items"] = Lists(tasks, (id, name) => new JsonObject { ["id"] = id, ["title"] = name }) })));
            app.MapGet("/tasks/v1/lists/{list}/tasks", (HttpContext http, string list) => WithTasks(state, http, "google", tasks =>
                MobileBackend.Json(new JsonObject { ["items"] = new JsonArray(tasks.Where(t => t.ListId == list).Select(Google).ToArray()) })));
            app.MapMethods("/tasks/v1/lists/{list}/tasks/{id}", new[] { "PATCH" }, async (HttpContext http, string list, string id) =>
            {
                // Only status is read from the patch, and any status other than "completed"
                // reopens the task. A patched title or due date is ignored in this stub, while
                // Google Tasks applies each field sent.
                var patch = await MobileBackend.ReadObject(http.Request);
                return WithTasks(state, http, "google", tasks => Update(state, tasks.FirstOrDefault(t => t.ListId == list && t.Id == id),
                    (string)patch?["status"] == "completed", Google));
            });

            app.MapGet("/beta/me/outlook/taskFolders", (HttpContext http) => WithTasks(state, http, "microsoft", tasks =>
                MobileBackend.Json(new JsonObject { ["value"] = Lists(tasks, (id, name) => new JsonObject { ["id"] = id, ["name"] = name }) })));
            app.MapGet("/beta/me/outlook/taskFolders/{list}/tasks", (HttpContext http, string list) => WithTasks(state, http, "microsoft", tasks =>
                MobileBackend.Json(new JsonObject { ["value"] = new JsonArray(tasks.Where(t => t.ListId == list).Select(Microsoft).ToArray()) })));
            app.MapMethods("/beta/me/outlook/tasks/{id}", new[] { "PATCH" }, async (HttpContext http, string id) =>
            {
                var patch = await MobileBackend.ReadObject(http.Request);
                return WithTasks(state, http, "microsoft", tasks => Update(state, tasks.FirstOrDefault(t => t.Id == id),
                    (string)patch?["status"] == "completed", Microsoft));
            });

            app.MapGet("/rest/v2/projects", (HttpContext http) => WithTasks(state, http, "todoist", tasks =>
                MobileBackend.Json(Lists(tasks, (id, name) => new JsonObject { ["id"] = id, ["name"] = name }))));
            app.MapGet("/rest/v2/tasks", (HttpContext http, string project_id) => WithTasks(state, http, "todoist", tasks =>
                MobileBackend.Json(new JsonArray(tasks.Where(t => (project_id == null || t.ListId == project_id) && !t.Completed).Select(Todoist).ToArray()))));
            app.MapPost("/rest/v2/tasks/{id}/{action}", (HttpContext http, string id, string action) => WithTasks(state, http, "todoist", tasks =>
                action != "close" && action != "reopen" ? Results.NotFound()
                    : Update(state, tasks.FirstOrDefault(t => t.Id == id), action == "close", t => null)));
        }

        private static void MapOAuth(WebApplication app, State state, string provider, string authorizePath, string tokenPath)
        {
            // client_id, scope and response_type are never read here, unlike the real providers,
            // which refuse an authorization request from a client they do not know.
            app.MapGet(authorizePath, (HttpContext http) =>
            {
                var redirect_uri = (string)http.Request.Query["redirect_uri"];
                var login_hint = (string)http.Request.Query["login_hint"];
                if (string.IsNullOrEmpty(redirect_uri))
                {
                    return Results.BadRequest();
                }
                lock (state)
                {
                    var code = State.NewToken();
                    state.TodoGrants["code:" + code] = provider + "|" + (login_hint ?? "user");
                    state.Save();
                    var query = $"code={code}" + (http.Request.Query.ContainsKey("state") ? "&state=" + Uri.EscapeDataString(http.Request.Query["state"]) : "");
                    return Results.Redirect(redirect_uri + (redirect_uri.Contains('?') ? "&" : "?") + query);
                }
            });
            app.MapPost(tokenPath, async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                // Only grant_type, code and refresh_token are read; client_id and client_secret
                // are never checked in this stub, whereas the providers reject a token request
                // without valid client credentials.
                var grantKey = form["grant_type"] == "refresh_token" ? "refresh:" + form["refresh_token"] : "code:" + form["code"];
                lock (state)
                {
                    if (!state.TodoGrants.TryGetValue(grantKey, out var grant) || !grant.StartsWith(provider + "|"))
                    {
                        return MobileBackend.Json(new JsonObject { ["error"] = "invalid_grant" }, StatusCodes.Status400BadRequest);
                    }
                    if (grantKey.StartsWith("code:"))
                    {
                        state.TodoGrants.Remove(grantKey);
                    }
                    var accessToken = State.NewToken();
                    var refreshToken = State.NewToken();
                    state.TodoGrants["access:" + accessToken] = grant;
                    state.TodoGrants["refresh:" + refreshToken] = grant;
                    state.Save();
                    // expires_in claims 3600 seconds, but WithTasks keeps accepting the access
                    // token indefinitely in this stub, unlike the providers, whose tokens stop
                    // working once they expire.
                    return MobileBackend.Json(new JsonObject
                    {
                        ["access_token"] = accessToken,
                        ["refresh_token"] = refreshToken,
                        ["expires_in"] = 3600,
                        ["token_type"] = "Bearer",
                    });
                }
            });
        }

        private static IResult WithTasks(State state, HttpContext http, string provider, Func<List<TodoTask>, IResult> action)
        {
            var header = (string)http.Request.Headers.Authorization ?? "";
            var token = header.StartsWith("Bearer ") ? header.Substring(7) : (string)http.Request.Query["access_token"];
            lock (state)
            {
                if (token == null || !state.TodoGrants.TryGetValue("access:" + token, out var grant) || !grant.StartsWith(provider + "|"))
                {
                    return Results.Unauthorized();
                }
                return action(state.TodoTasks.TryGetValue(grant, out var tasks) ? tasks : new List<TodoTask>());
            }
        }

        private static IResult Update(State state, TodoTask task, bool completed, Func<TodoTask, JsonObject> render)
        {
            if (task == null)
            {
                return Results.NotFound();
            }
            task.Completed = completed;
            state.Save();
            var body = render(task);
            return body == null ? Results.NoContent() : MobileBackend.Json(body);
        }

        private static JsonArray Lists(List<TodoTask> tasks, Func<string, string, JsonObject> render)
        {
            return new JsonArray(tasks.GroupBy(t => t.ListId).Select(g => (JsonNode)render(g.Key, g.First().ListName)).ToArray());
        }

        private static JsonObject Google(TodoTask task) => new JsonObject
        {
            ["kind"] = "tasks#task",
            ["id"] = task.Id,
            ["title"] = task.Title,
            ["status"] = task.Completed ? "completed" : "needsAction",
            ["due"] = task.Due?.ToString("yyyy-MM-ddT00:00:00.000Z"),
        };

        private static JsonObject Microsoft(TodoTask task) => new JsonObject
        {
            ["id"] = task.Id,
            ["subject"] = task.Title,
            ["status"] = task.Completed ? "completed" : "notStarted",
            ["dueDateTime"] = task.Due == null ? null : new JsonObject { ["dateTime"] = task.Due.Value.ToString("yyyy-MM-ddT00:00:00.0000000"), ["timeZone"] = "UTC" },
            ["recurrence"] = task.Recurring ? new JsonObject { ["pattern"] = new JsonObject { ["type"] = "daily", ["interval"] = 1 } } : null,
        };

        private static JsonObject Todoist(TodoTask task) => new JsonObject
        {
            ["id"] = task.Id,
            ["project_id"] = task.ListId,
            ["content"] = task.Title,
            ["is_completed"] = task.Completed,
            ["due"] = task.Due == null ? null : new JsonObject { ["date"] = task.Due.Value.ToString("yyyy-MM-dd"), ["is_recurring"] = task.Recurring },
        };
    }
}
