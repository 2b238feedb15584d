// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): a query on a sync
// table. The operators are evaluated in memory over the rows of the local table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);

        Task<List<T>> ToListAsync();

        Task<IEnumerable<T>> ToEnumerableAsync();
    }

    internal class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        private readonly Func<Task<List<T>>> source;
        private readonly Func<IEnumerable<T>, IEnumerable<T>> operators;

        internal MobileServiceTableQuery(Func<Task<List<T>>> source, Func<IEnumerable<T>, IEnumerable<T>> operators = null)
        {
            this.source = source;
            this.operators = operators ?? (items => items);
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            // Any predicate compiles and runs here, even one the real client cannot translate into
            // a store query and rejects with NotSupportedException.
            var compiled = predicate.Compile();
            return new MobileServiceTableQuery<T>(source, items => operators(items).Where(compiled));
        }

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var compiled = keySelector.Compile();
            return new MobileServiceTableQuery<T>(source, items => operators(items).OrderByDescending(compiled));
        }

        public async Task<List<T>> ToListAsync()
        {
            return operators(await source()).ToList();
        }

        public async Task<IEnumerable<T>> ToEnumerableAsync()
        {
            return await ToListAsync();
        }
    }
}
