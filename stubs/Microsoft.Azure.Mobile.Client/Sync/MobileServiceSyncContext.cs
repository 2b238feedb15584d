// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): the sync context.
// Local changes are kept as operations in the store's __operations table (collapsed per item as the client does) and
// sent to the backend's /tables/<Table> by PushAsync; PullAsync fetches the rows changed since the query's last pull.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncContext
    {
        Task InitializeAsync(IMobileServiceLocalStore store);

        Task PushAsync(CancellationToken cancellationToken);
    }

    internal class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        private const int PageSize = 50;
        private const string Operations = "__operations";
        private readonly MobileServiceClient client;
        private readonly SemaphoreSlim operationsLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim pushLock = new SemaphoreSlim(1, 1);
        private MobileServiceSQLiteStore store;

        internal MobileServiceSyncContext(MobileServiceClient client)
        {
            this.client = client;
        }

        internal MobileServiceSQLiteStore Store => store ?? throw new InvalidOperationException("SyncContext is not yet initialized.");

        public async Task InitializeAsync(IMobileServiceLocalStore localStore)
        {
            // Any store other than MobileServiceSQLiteStore fails this cast with an
            // InvalidCastException, whereas the client library accepts any
            // IMobileServiceLocalStore.
            var sqliteStore = (MobileServiceSQLiteStore)localStore;
            await sqliteStore.InitializeAsync();
            store = sqliteStore;
        }

        public Task PushAsync(CancellationToken cancellationToken)
        {
            return PushAsync(null, cancellationToken);
        }

        internal async Task ExecuteLocalAsync(MobileServiceTableOperationKind kind, string tableName, JObject item)
        {
            var itemId = MobileServiceSerializer.GetId(item);
            await operationsLock.WaitAsync();
            try
            {
                var pending = (await ReadOperationsAsync(tableName, itemId)).FirstOrDefault();
                var pendingKind = pending == null ? (MobileServiceTableOperationKind?)null : KindOf(pending);
                if (pendingKind == MobileServiceTableOperationKind.Delete
                    || (kind == MobileServiceTableOperationKind.Insert && (pending != null || await Store.LookupAsync(tableName, itemId) != null)))
                {
                    throw new InvalidOperationException($"{kind} of the item '{itemId}' in '{tableName}' is not possible: the item exists or its delete is pending.");
                }
                if (kind == MobileServiceTableOperationKind.Delete)
                {
                    var existing = await Store.LookupAsync(tableName, itemId) ?? item;
                    await Store.DeleteByIdAsync(tableName, itemId);
                    if (pending != null)
                    {
                        await Store.DeleteByIdAsync(Operations, (string)pending["id"]);
                    }
                    if (pendingKind != MobileServiceTableOperationKind.Insert)
                    {
                        await AddOperationAsync(kind, tableName, itemId, existing);
                    }
                    return;
                }
                await Store.UpsertAsync(tableName, item);
                if (pending == null)
                {
                    await AddOperationAsync(kind, tableName, itemId, null);
                }
                else
                {
                    pending["edits"] = (long)pending["edits"] + 1;
                    await Store.UpsertAsync(Operations, pending);
                }
            }
            finally
            {
                operationsLock.Release();
            }
        }

        internal async Task PushAsync(string tableName, CancellationToken cancellationToken)
        {
            await pushLock.WaitAsync();
            try
            {
                var errors = new List<MobileServiceTableOperationError>();
                foreach (var operation in await ReadOperationsAsync(tableName))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }
                    var kind = KindOf(operation);
                    var table = (string)operation["tableName"];
                    var itemId = (string)operation["itemId"];
                    var item = kind == MobileServiceTableOperationKind.Delete ? (JObject)operation["item"] : await Store.LookupAsync(table, itemId);
                    if (item == null)
                    {
                        await Store.DeleteByIdAsync(Operations, (string)operation["id"]);
                        continue;
                    }
                    var body = kind == MobileServiceTableOperationKind.Delete ? null : (JObject)item.DeepClone();
                    body?.Remove("createdAt");
                    body?.Remove("updatedAt");
                    var path = $"tables/{table}" + (kind == MobileServiceTableOperationKind.Insert ? "" : "/" + Uri.EscapeDataString(itemId));
                    var method = kind == MobileServiceTableOperationKind.Insert ? HttpMethod.Post
                        : kind == MobileServiceTableOperationKind.Update ? HttpMethod.Patch : HttpMethod.Delete;
                    using (var response = await client.SendAsync(method, path, body, cancellationToken))
                    {
                        var result = MobileServiceSerializer.Parse(await response.Content.ReadAsStringAsync()) as JObject;
                        if (response.IsSuccessStatusCode || (kind == MobileServiceTableOperationKind.Delete && response.StatusCode == HttpStatusCode.NotFound))
                        {
                            await CompleteOperationAsync(operation, kind, table, item, result);
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new MobileServicePushFailedException(new MobileServicePushCompletionResult(errors),
                                new MobileServiceInvalidOperationException("The push was cancelled: the user is not authorized.", response.RequestMessage, response));
                        }
                        else
                        {
                            errors.Add(new MobileServiceTableOperationError(this, (string)operation["id"], kind, response.StatusCode, table, item, result));
                        }
                    }
                }
                if (errors.Count > 0)
                {
                    throw new MobileServicePushFailedException(new MobileServicePushCompletionResult(errors), null);
                }
            }
            finally
            {
                pushLock.Release();
            }
        }

        /// <summary>
        /// No query reaches this method, so a pull fetches every row of the table changed since the
        /// delta token, whereas the client library applies the query's filter to the pull.
        /// </summary>
        internal async Task PullAsync(string tableName, string queryId, bool pushOtherTables, CancellationToken cancellationToken)
        {
            if ((await ReadOperationsAsync(tableName)).Count > 0)
            {
                await PushAsync(pushOtherTables ? null : tableName, cancellationToken);
            }
            var tokenKey = $"deltaToken|{tableName}|{queryId}";
            var deltaToken = (string)(queryId == null ? null : await Store.LookupAsync("__config", tokenKey))?["value"] ?? "1970-01-01T00:00:00.000Z";
            var maxUpdatedAt = deltaToken;
            for (var skip = 0; ; skip += PageSize)
            {
                var filter = Uri.EscapeDataString($"(updatedAt ge datetimeoffset'{deltaToken}')");
                var path = $"tables/{tableName}?$filter={filter}&$orderby=updatedAt&$skip={skip}&$top={PageSize}&__includeDeleted=true";
                JArray page;
                using (var response = await client.SendAsync(HttpMethod.Get, path, null, cancellationToken))
                {
                    page = MobileServiceSerializer.Parse(await response.Content.ReadAsStringAsync()) as JArray;
                    if (!response.IsSuccessStatusCode || page == null)
                    {
                        throw new MobileServiceInvalidOperationException($"The request could not be completed. ({response.ReasonPhrase})", response.RequestMessage, response);
                    }
                }
                foreach (JObject item in page)
                {
                    var itemId = MobileServiceSerializer.GetId(item);
                    if ((await ReadOperationsAsync(tableName, itemId)).Count > 0)
                    {
                        continue;
                    }
                    await ((bool?)item["deleted"] == true ? Store.DeleteByIdAsync(tableName, itemId) : Store.UpsertAsync(tableName, item));
                    var updatedAt = (string)item["updatedAt"];
                    maxUpdatedAt = string.CompareOrdinal(updatedAt, maxUpdatedAt) > 0 ? updatedAt : maxUpdatedAt;
                }
                if (page.Count < PageSize)
                {
                    break;
                }
            }
            if (queryId != null)
            {
                await Store.UpsertAsync("__config", new JObject { ["id"] = tokenKey, ["value"] = maxUpdatedAt });
            }
        }

        internal async Task PurgeAsync(string tableName, bool force)
        {
            await operationsLock.WaitAsync();
            try
            {
                if (!force && (await ReadOperationsAsync(tableName)).Count > 0)
                {
                    throw new InvalidOperationException("The table cannot be purged because it has pending operations.");
                }
                var parameters = new Dictionary<string, object> { ["@t"] = tableName, ["@k"] = $"deltaToken|{tableName}|%" };
                await Store.DeleteAsync(Operations, "tableName = @t", parameters);
                await Store.DeleteAsync("__config", "id LIKE @k", parameters);
                await Store.DeleteAsync(tableName, "1 = 1", null);
            }
            finally
            {
                operationsLock.Release();
            }
        }

        /// <summary>Drops a failed operation and discards the local item or replaces it with the given one.</summary>
        internal async Task CancelOperationAsync(string operationId, string tableName, JObject item)
        {
            var operation = await Store.LookupAsync(Operations, operationId)
                ?? throw new InvalidOperationException("The operation has been changed and cannot be cancelled.");
            await Store.DeleteByIdAsync(Operations, operationId);
            await (item == null ? Store.DeleteByIdAsync(tableName, (string)operation["itemId"]) : Store.UpsertAsync(tableName, item));
        }

        /// <summary>Keeps a failed operation for the next push, with the given item.</summary>
        internal async Task UpdateOperationAsync(string operationId, string tableName, JObject item)
        {
            var operation = await Store.LookupAsync(Operations, operationId)
                ?? throw new InvalidOperationException("The operation has been changed and cannot be updated.");
            if (KindOf(operation) == MobileServiceTableOperationKind.Delete)
            {
                operation["item"] = item;
                await Store.UpsertAsync(Operations, operation);
            }
            else
            {
                await Store.UpsertAsync(tableName, item);
            }
        }

        private async Task CompleteOperationAsync(JObject operation, MobileServiceTableOperationKind kind, string table, JObject item, JObject result)
        {
            await operationsLock.WaitAsync();
            try
            {
                var parameters = new Dictionary<string, object> { ["@id"] = (string)operation["id"], ["@e"] = (long)operation["edits"] };
                if (await Store.DeleteAsync(Operations, "id = @id AND edits = @e", parameters) == 0)
                {
                    // changed locally while it was pushed: it stays queued, as an update once the insert is done
                    var current = await Store.LookupAsync(Operations, (string)operation["id"]);
                    if (current != null && kind == MobileServiceTableOperationKind.Insert)
                    {
                        current["kind"] = MobileServiceTableOperationKind.Update.ToString();
                        await Store.UpsertAsync(Operations, current);
                    }
                }
                else if (kind != MobileServiceTableOperationKind.Delete && result != null)
                {
                    item.Merge(result);
                    await Store.UpsertAsync(table, item);
                }
            }
            finally
            {
                operationsLock.Release();
            }
        }

        private Task<List<JObject>> ReadOperationsAsync(string tableName = null, string itemId = null)
        {
            return Store.ReadAsync(Operations, "WHERE (@t IS NULL OR tableName = @t) AND (@i IS NULL OR itemId = @i) ORDER BY sequence",
                new Dictionary<string, object> { ["@t"] = tableName, ["@i"] = itemId });
        }

        private async Task AddOperationAsync(MobileServiceTableOperationKind kind, string tableName, string itemId, JObject item)
        {
            var last = (await ReadOperationsAsync()).LastOrDefault();
            await Store.UpsertAsync(Operations, new JObject
            {
                ["id"] = Guid.NewGuid().ToString(), ["sequence"] = last == null ? 0 : (long)last["sequence"] + 1, ["kind"] = kind.ToString(),
                ["tableName"] = tableName, ["itemId"] = itemId, ["item"] = item, ["edits"] = 0,
            });
        }

        private static MobileServiceTableOperationKind KindOf(JObject operation)
        {
            return Enum.Parse<MobileServiceTableOperationKind>((string)operation["kind"]);
        }
    }
}
