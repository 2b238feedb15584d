// Stand-in for the servers FocusBox calls: what they keep. In memory; saved to <data>/backend.json after each change
// when a data folder is given, and loaded from there at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public class State
    {
        private string file;
        private DateTime lastNow;

        /// <summary>"table|userId" -> id -> item, with the system properties createdAt, updatedAt, version, deleted.</summary>
        public Dictionary<string, Dictionary<string, JsonObject>> Tables { get; set; } = new Dictionary<string, Dictionary<string, JsonObject>>();

        /// <summary>Mobile backend tokens (X-ZUMO-AUTH) -> userId ("sid:...").</summary>
        public Dictionary<string, string> Tokens { get; set; } = new Dictionary<string, string>();

        /// <summary>userId -> [provider, name].</summary>
        public Dictionary<string, string[]> Users { get; set; } = new Dictionary<string, string[]>();

        public long Version { get; set; }

        public Dictionary<string, string> StoreTokens { get; set; } = new Dictionary<string, string>();

        /// <summary>userId -> the store purchases verified for the user.</summary>
        public Dictionary<string, List<JsonObject>> Purchases { get; set; } = new Dictionary<string, List<JsonObject>>();

        public Dictionary<string, JsonObject> DeviceActivities { get; set; } = new Dictionary<string, JsonObject>();

        /// <summary>Todo provider codes and tokens -> "provider|user".</summary>
        public Dictionary<string, string> TodoGrants { get; set; } = new Dictionary<string, string>();

        /// <summary>"provider|user" -> the user's lists and tasks at that provider.</summary>
        public Dictionary<string, List<TodoTask>> TodoTasks { get; set; } = new Dictionary<string, List<TodoTask>>();

        public static State Load(string folder)
        {
            State state = null;
            var file = folder == null ? null : Path.Combine(folder, "backend.json");
            if (file != null && File.Exists(file))
            {
                state = JsonSerializer.Deserialize<State>(File.ReadAllText(file));
            }
            state ??= new State();
            state.file = file;
            return state;
        }

        public void Save()
        {
            if (file != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonSerializer.Serialize(this));
            }
        }

        /// <summary>The time stamp of a change: ISO UTC with milliseconds, strictly increasing.</summary>
        public string Now()
        {
            var now = DateTime.UtcNow;
            lastNow = now > lastNow ? now : lastNow.AddMilliseconds(1);
            return lastNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }

        public static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }

        public string UserOf(HttpRequest request)
        {
            var token = (string)request.Headers["X-ZUMO-AUTH"];
            return token != null && Tokens.TryGetValue(token, out var user) ? user : null;
        }

        public Dictionary<string, JsonObject> Table(string table, string user)
        {
            var key = table + "|" + user;
            if (!Tables.TryGetValue(key, out var rows))
            {
                Tables[key] = rows = new Dictionary<string, JsonObject>();
            }
            return rows;
        }
    }

    public class TodoTask
    {
        public string Id { get; set; }
        public string ListId { get; set; }
        public string ListName { get; set; }
        public string Title { get; set; }
        public bool Completed { get; set; }
        public DateTime? Due { get; set; }
        public bool Recurring { get; set; }
    }
}
