// Stand-in for the servers FocusBox calls: the Azure mobile backend. Its sign-in is plain: /.auth/login/<provider>
// signs in the user named by login_hint (default "user") at once and answers with the token (or, given
// post_login_redirect_url, redirects there with #token=<the same JSON>); the easy tables keep each
// user's rows apart, soft-delete them and answer the client's incremental pulls (updatedAt ge ..., __includeDeleted).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    internal static class MobileBackend
    {
        private static readonly string[] SystemProperties = { "id", "createdAt", "updatedAt", "version", "deleted" };

        public static void Map(WebApplication app, State state)
        {
            app.MapMethods("/.auth/login/{provider}", new[] { "GET", "POST" }, async (HttpContext http, string provider) =>
            {
                var body = await ReadObject(http.Request);
                var name = (string)http.Request.Query["login_hint"] ?? (string)body?["login_hint"] ?? "user";
                lock (state)
                {
                    var userId = "sid:" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(provider.ToLowerInvariant() + ":" + name))).ToLowerInvariant();
                    state.Users[userId] = new[] { provider.ToLowerInvariant(), name };
                    var redirect = (string)http.Request.Query["post_login_redirect_url"];
                    if (redirect == null)
                    {
                        return Issue(state, userId);
                    }
                    var token = Uri.EscapeDataString(IssueToken(state, userId).ToJsonString());
                    return Results.Redirect(Uri.UnescapeDataString(redirect) + "#token=" + token);
                }
            });
            app.MapGet("/.auth/refresh", (HttpContext http) => WithUser(state, http, userId => Issue(state, userId)));
            app.MapGet("/.auth/me", (HttpContext http) => WithUser(state, http, userId =>
                {
                    var user = state.Users[userId];
                    return Json(new JsonArray(new JsonObject
                    {
                        ["provider_name"] = user[0],
                        ["user_id"] = $"{user[1]}@{user[0]}.example",
                        ["user_claims"] = new JsonArray(
                            new JsonObject { ["typ"] = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", ["val"] = userId.Substring(4) },
                            new JsonObject { ["typ"] = "name", ["val"] = user[1] }),
                    }));
                }));
            // Logout here only drops the X-ZUMO-AUTH token and answers 200, while App Service's
            // /.auth/logout clears the session and answers with a redirect.
            app.MapGet("/.auth/logout", (HttpContext http) =>
            {
                lock (state)
                {
                    state.Tokens.Remove((string)http.Request.Headers["X-ZUMO-AUTH"] ?? "");
                    state.Save();
                    return Results.Ok();
                }
            });

            app.MapGet("/tables/{table}", (HttpContext http, string table) =>
            {
                var query = http.Request.Query;
                // Of $filter only an updatedAt ge datetimeoffset clause is read; any other filter
                // clause, $orderby and $select are ignored and rows always come ordered by
                // updatedAt then id, whereas the Azure Mobile Apps table API applies the full
                // OData query.
                var since = Regex.Match((string)query["$filter"] ?? "", @"updatedAt ge datetimeoffset'([^']+)'");
                var from = since.Success ? DateTimeOffset.Parse(since.Groups[1].Value).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") : null;
                var includeDeleted = string.Equals(query["__includeDeleted"], "true", StringComparison.OrdinalIgnoreCase);
                var skip = int.TryParse(query["$skip"], out var s) ? s : 0;
                var top = int.TryParse(query["$top"], out var t) ? t : 50;
                return WithUser(state, http, userId =>
                {
                    var items = state.Table(table, userId).Values
                        .Where(i => includeDeleted || !(bool)i["deleted"])
                        .Where(i => from == null || string.CompareOrdinal((string)i["updatedAt"], from) >= 0)
                        .OrderBy(i => (string)i["updatedAt"]).ThenBy(i => (string)i["id"])
                        .Skip(skip).Take(top);
                    return Json(new JsonArray(items.Select(i => i.DeepClone()).ToArray()));
                });
            });
            app.MapPost("/tables/{table}", async (HttpContext http, string table) =>
            {
                var item = await ReadObject(http.Request) ?? new JsonObject();
                return WithUser(state, http, userId =>
                {
                    var rows = state.Table(table, userId);
                    var id = (string)item["id"] ?? Guid.NewGuid().ToString();
                    if (rows.TryGetValue(id, out var existing))
                    {
                        return Json(existing.DeepClone(), StatusCodes.Status409Conflict);
                    }
                    foreach (var name in SystemProperties)
                    {
                        item.Remove(name);
                    }
                    var now = state.Now();
                    item["id"] = id;
                    item["createdAt"] = now;
                    item["updatedAt"] = now;
                    item["version"] = NextVersion(state);
                    item["deleted"] = false;
                    rows[id] = item;
                    state.Save();
                    return Json(item.DeepClone(), StatusCodes.Status201Created);
                });
            });
            // No If-Match header is read, so a PATCH or DELETE never fails on a stale version,
            // unlike Azure Mobile Apps, which answers 412 when the given version does not match.
            app.MapMethods("/tables/{table}/{id}", new[] { "PATCH", "DELETE" }, async (HttpContext http, string table, string id) =>
            {
                var patch = await ReadObject(http.Request) ?? new JsonObject();
                return WithUser(state, http, userId =>
                {
                    if (!state.Table(table, userId).TryGetValue(id, out var item))
                    {
                        return Results.NotFound();
                    }
                    if ((bool)item["deleted"])
                    {
                        return HttpMethods.IsDelete(http.Request.Method) ? Results.NotFound() : Json(item.DeepClone(), StatusCodes.Status412PreconditionFailed);
                    }
                    foreach (var property in patch.Where(p => !SystemProperties.Contains(p.Key)).ToList())
                    {
                        item[property.Key] = property.Value?.DeepClone();
                    }
                    item["deleted"] = HttpMethods.IsDelete(http.Request.Method);
                    item["updatedAt"] = state.Now();
                    item["version"] = NextVersion(state);
                    state.Save();
                    return Json(item.DeepClone());
                });
            });
        }

        internal static IResult WithUser(State state, HttpContext http, Func<string, IResult> action)
        {
            lock (state)
            {
                var userId = state.UserOf(http.Request);
                return userId == null ? Results.Unauthorized() : action(userId);
            }
        }

        private static IResult Issue(State state, string userId)
        {
            return Json(IssueToken(state, userId));
        }

        private static JsonObject IssueToken(State state, string userId)
        {
            var token = State.NewToken();
            state.Tokens[token] = userId;
            state.Save();
            return new JsonObject { ["authenticationToken"] = token, ["user"] = new JsonObject { ["userId"] = userId } };
        }

        private static string NextVersion(State state)
        {
            return Convert.ToBase64String(BitConverter.GetBytes(++state.Version));
        }

        internal static async Task<JsonObject> ReadObject(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) || request.HasFormContentType ? null : JsonNode.Parse(text) as JsonObject;
        }

        internal static IResult Json(JsonNode node, int statusCode = StatusCodes.Status200OK)
        {
            return Results.Text(node.ToJsonString(), "application/json", Encoding.UTF8, statusCode);
        }
    }
}
