// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): the SQLite local store.
// Real SQLite through Microsoft.Data.Sqlite: a table per defined type, a column per serialized member (plus the system
// columns), dates as Unix seconds, bools as 0/1, enums as names; the sync queue (__operations) and the pull delta
// tokens (__config) live in the same file. Access to one file is serialized.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.WindowsAzure.MobileServices.Query;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore : IMobileServiceLocalStore
    {
        internal enum ColumnType { TEXT, INTEGER, FLOAT, BOOLEAN, DATETIME, JSON }

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly Dictionary<string, SemaphoreSlim> FileLocks = new Dictionary<string, SemaphoreSlim>();

        private readonly Dictionary<string, Dictionary<string, ColumnType>> tables =
            new Dictionary<string, Dictionary<string, ColumnType>>(StringComparer.OrdinalIgnoreCase);
        private readonly string connectionString;
        private readonly SemaphoreSlim fileLock;
        private bool initialized;

        public MobileServiceSQLiteStore(string fileName)
        {
            var path = System.IO.Path.GetFullPath(fileName);
            connectionString = new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();
            lock (FileLocks)
            {
                if (!FileLocks.TryGetValue(path, out fileLock))
                {
                    FileLocks[path] = fileLock = new SemaphoreSlim(1, 1);
                }
            }
            // Only the queue and config tables are defined, and in the constructor; the real
            // client defines its system tables, a sync error table (__errors) among them, when the
            // sync context is initialized.
            DefineTable("__operations", new Dictionary<string, ColumnType>
            {
                ["id"] = ColumnType.TEXT, ["sequence"] = ColumnType.INTEGER, ["kind"] = ColumnType.TEXT, ["tableName"] = ColumnType.TEXT,
                ["itemId"] = ColumnType.TEXT, ["item"] = ColumnType.JSON, ["edits"] = ColumnType.INTEGER,
            });
            DefineTable("__config", new Dictionary<string, ColumnType> { ["id"] = ColumnType.TEXT, ["value"] = ColumnType.TEXT });
        }

        public Task<IList<JObject>> ExecuteQueryAsync(string tableName, string sql, IDictionary<string, object> parameters)
        {
            var columns = GetTable(tableName);
            return Run(connection => (IList<JObject>)Query(connection, sql, parameters, columns));
        }

        public Task DeleteAsync(MobileServiceTableQueryDescription query)
        {
            var where = query.ToSqlWhere(GetTable(query.TableName));
            return Run(connection => Execute(connection, $"DELETE FROM [{query.TableName}]{where}", query.Parameters));
        }

        internal void DefineTable(Type type)
        {
            var contract = (JsonObjectContract)MobileServiceSerializer.Serializer.ContractResolver.ResolveContract(type);
            var columns = contract.Properties.Where(p => !p.Ignored && p.Readable).ToDictionary(p => p.PropertyName, p => GetColumnType(p.PropertyType), StringComparer.OrdinalIgnoreCase);
            columns.TryAdd("id", ColumnType.TEXT);
            columns.TryAdd("createdAt", ColumnType.DATETIME);
            columns.TryAdd("updatedAt", ColumnType.DATETIME);
            columns.TryAdd("version", ColumnType.TEXT);
            columns.TryAdd("deleted", ColumnType.BOOLEAN);
            DefineTable(type.Name, columns);
        }

        /// <summary>
        /// Private here, so tables come only from a type or the constructor; the real store also
        /// has a public DefineTable(string, JObject) that takes the columns from a sample item.
        /// </summary>
        private void DefineTable(string name, Dictionary<string, ColumnType> columns)
        {
            if (initialized)
            {
                throw new InvalidOperationException("Cannot define a table after the local store is initialized.");
            }
            tables[name] = new Dictionary<string, ColumnType>(columns, StringComparer.OrdinalIgnoreCase);
        }

        private static ColumnType GetColumnType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(DateTime) || type == typeof(DateTimeOffset) ? ColumnType.DATETIME
                : type == typeof(bool) ? ColumnType.BOOLEAN
                : type == typeof(string) || type == typeof(Guid) || type.IsEnum || type == typeof(TimeSpan) || type == typeof(Uri) ? ColumnType.TEXT
                : type == typeof(float) || type == typeof(double) || type == typeof(decimal) ? ColumnType.FLOAT
                : type.IsPrimitive ? ColumnType.INTEGER : ColumnType.JSON;
        }

        internal async Task InitializeAsync()
        {
            await Run(connection =>
            {
                foreach (var table in tables)
                {
                    var columns = table.Value.Where(c => c.Key != "id").Select(c => $", [{c.Key}] {(c.Value == ColumnType.JSON ? "TEXT" : c.Value.ToString())}");
                    Execute(connection, $"CREATE TABLE IF NOT EXISTS [{table.Key}] ([id] TEXT PRIMARY KEY{string.Concat(columns)})", null);
                    var existing = Query(connection, $"PRAGMA table_info([{table.Key}])", null, null).Select(r => (string)r["name"]);
                    foreach (var column in table.Value.Keys.Except(existing, StringComparer.OrdinalIgnoreCase))
                    {
                        Execute(connection, $"ALTER TABLE [{table.Key}] ADD COLUMN [{column}] {(table.Value[column] == ColumnType.JSON ? "TEXT" : table.Value[column].ToString())}", null);
                    }
                }
                return 0;
            });
            initialized = true;
        }

        internal Dictionary<string, ColumnType> GetTable(string tableName)
        {
            return tables.TryGetValue(tableName, out var columns) ? columns
                : throw new InvalidOperationException($"Table with name '{tableName}' is not defined.");
        }

        internal async Task<JObject> LookupAsync(string tableName, string id)
        {
            return (await ReadAsync(tableName, "WHERE [id] = @id", new Dictionary<string, object> { ["@id"] = id })).FirstOrDefault();
        }

        internal Task<List<JObject>> ReadAsync(string tableName, string where = "", IDictionary<string, object> parameters = null)
        {
            var columns = GetTable(tableName);
            return Run(connection => Query(connection, $"SELECT * FROM [{tableName}] {where}", parameters, columns));
        }

        /// <summary>Inserts or replaces the whole row: columns missing in the item become NULL.</summary>
        internal Task UpsertAsync(string tableName, JObject item)
        {
            var columns = GetTable(tableName).ToList();
            var parameters = columns.Select((c, i) => ("@p" + i, ToStore(item.GetValue(c.Key, StringComparison.OrdinalIgnoreCase), c.Value)))
                .ToDictionary(p => p.Item1, p => p.Item2);
            var sql = $"INSERT OR REPLACE INTO [{tableName}] ({string.Join(", ", columns.Select(c => $"[{c.Key}]"))}) VALUES ({string.Join(", ", parameters.Keys)})";
            return Run(connection => Execute(connection, sql, parameters));
        }

        internal Task<int> DeleteAsync(string tableName, string where, IDictionary<string, object> parameters)
        {
            return Run(connection => Execute(connection, $"DELETE FROM [{tableName}] WHERE {where}", parameters));
        }

        internal Task<int> DeleteByIdAsync(string tableName, string id)
        {
            return DeleteAsync(tableName, "[id] = @id", new Dictionary<string, object> { ["@id"] = id });
        }

        private async Task<T> Run<T>(Func<SqliteConnection, T> action)
        {
            await fileLock.WaitAsync();
            try
            {
                // A new connection is opened and closed on each call, with pooling off, so nothing
                // stays open between calls; the real store keeps one connection open until
                // disposed, and this one has no Dispose.
                using (var connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    return action(connection);
                }
            }
            finally
            {
                fileLock.Release();
            }
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, IDictionary<string, object> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            }
            return command;
        }

        private static int Execute(SqliteConnection connection, string sql, IDictionary<string, object> parameters)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Rows as JObjects: defined columns typed back (dates, bools, JSON), other values and aliases as they come, NULL as null.</summary>
        private static List<JObject> Query(SqliteConnection connection, string sql, IDictionary<string, object> parameters, Dictionary<string, ColumnType> columns)
        {
            var result = new List<JObject>();
            using (var command = CreateCommand(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new JObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        row[reader.GetName(i)] = columns != null && columns.TryGetValue(reader.GetName(i), out var type) ? FromStore(value, type) : new JValue(value);
                    }
                    result.Add(row);
                }
            }
            return result;
        }

        private static object ToStore(JToken token, ColumnType type)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            switch (type)
            {
                case ColumnType.DATETIME:
                    var date = token.Type == JTokenType.Date ? ((JValue)token).Value : DateTimeOffset.Parse((string)token, CultureInfo.InvariantCulture);
                    var utc = date is DateTimeOffset offset ? offset.UtcDateTime : ((DateTime)date).ToUniversalTime();
                    return Math.Round((utc - Epoch).TotalSeconds, 3);
                case ColumnType.BOOLEAN:
                    return (bool)token ? 1L : 0L;
                case ColumnType.INTEGER:
                    return (long)token;
                case ColumnType.FLOAT:
                    return (double)token;
                case ColumnType.JSON:
                    return token.ToString(Formatting.None);
                default:
                    return (string)token;
            }
        }

        private static JToken FromStore(object value, ColumnType type)
        {
            return value == null ? JValue.CreateNull()
                : type == ColumnType.DATETIME ? new JValue(Epoch.AddSeconds(Convert.ToDouble(value, CultureInfo.InvariantCulture)))
                : type == ColumnType.BOOLEAN ? new JValue(Convert.ToInt64(value) != 0)
                : type == ColumnType.JSON ? JToken.Parse((string)value)
                : new JValue(value);
        }
    }

    public static class MobileServiceSQLiteStoreExtensions
    {
        public static void DefineTable<T>(this MobileServiceSQLiteStore store)
        {
            store.DefineTable(typeof(T));
        }
    }
}
