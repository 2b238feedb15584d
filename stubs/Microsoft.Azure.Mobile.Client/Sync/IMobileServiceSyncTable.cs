// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): a table of the local
// store whose changes are queued for the next push.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncTable<T>
    {
        IMobileServiceTableQuery<T> CreateQuery();

        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);

        Task<IEnumerable<T>> ToEnumerableAsync();

        Task<T> LookupAsync(string id);

        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);
    }

    internal class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        private readonly MobileServiceSyncContext context;

        internal MobileServiceSyncTable(MobileServiceSyncContext context)
        {
            this.context = context;
            context.Store.GetTable(TableName);
        }

        /// <summary>
        /// Always the bare type name in this stub; the real client resolves the table name through
        /// its serializer, where a DataTable attribute can set another name.
        /// </summary>
        public string TableName => typeof(T).Name;

        internal MobileServiceSyncContext Context => context;

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            return new MobileServiceTableQuery<T>(async () =>
                (await context.Store.ReadAsync(TableName)).ConvertAll(MobileServiceSerializer.FromJObject<T>));
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) => CreateQuery().Where(predicate);

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) => CreateQuery().OrderByDescending(keySelector);

        public Task<IEnumerable<T>> ToEnumerableAsync() => CreateQuery().ToEnumerableAsync();

        public async Task<T> LookupAsync(string id)
        {
            var item = string.IsNullOrEmpty(id) ? null : await context.Store.LookupAsync(TableName, id);
            return item == null ? default(T) : MobileServiceSerializer.FromJObject<T>(item);
        }

        public async Task InsertAsync(T instance)
        {
            var item = MobileServiceSerializer.ToJObject(instance);
            if (string.IsNullOrEmpty(MobileServiceSerializer.GetId(item)))
            {
                item["id"] = Guid.NewGuid().ToString();
                MobileServiceSerializer.Populate(new JObject { ["id"] = item["id"] }, instance);
            }
            await context.ExecuteLocalAsync(MobileServiceTableOperationKind.Insert, TableName, item);
        }

        public Task UpdateAsync(T instance)
        {
            return context.ExecuteLocalAsync(MobileServiceTableOperationKind.Update, TableName, ToJObjectWithId(instance));
        }

        public Task DeleteAsync(T instance)
        {
            return context.ExecuteLocalAsync(MobileServiceTableOperationKind.Delete, TableName, ToJObjectWithId(instance));
        }

        private static JObject ToJObjectWithId(T instance)
        {
            var item = MobileServiceSerializer.ToJObject(instance);
            if (string.IsNullOrEmpty(MobileServiceSerializer.GetId(item)))
            {
                throw new ArgumentException("The item must have an id.", nameof(instance));
            }
            return item;
        }
    }
}
