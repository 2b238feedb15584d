// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): pull and purge of a
// sync table. A pull first pushes the pending operations (of all tables, unless pushOtherTables is false).
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class MobileServiceSyncTableExtensions
    {
        public static Task PullAsync<T>(this IMobileServiceSyncTable<T> table, string queryId, IMobileServiceTableQuery<T> query,
            CancellationToken cancellationToken)
        {
            return PullAsync(table, queryId, query, true, cancellationToken);
        }

        public static Task PullAsync<T>(this IMobileServiceSyncTable<T> table, string queryId, IMobileServiceTableQuery<T> query,
            bool pushOtherTables, CancellationToken cancellationToken)
        {
            var syncTable = (MobileServiceSyncTable<T>)table;
            return syncTable.Context.PullAsync(syncTable.TableName, queryId, pushOtherTables, cancellationToken);
        }

        public static Task PurgeAsync<T>(this IMobileServiceSyncTable<T> table, bool force)
        {
            var syncTable = (MobileServiceSyncTable<T>)table;
            return syncTable.Context.PurgeAsync(syncTable.TableName, force);
        }
    }
}
