using System;
using System.Collections.Generic;
using System.Linq;

namespace FocusBox.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Uses T's default equality, unlike the comparer-based methods below.
        /// </summary>
        public static void AddIfNotContains<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Removes the items that the source does not have and returns them.
        /// </summary>
        public static IEnumerable<T> RemoveMissing<T>(this List<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            // Materialized first so RemoveAll does not change target while the query still reads
            // it.
            var missing = target.Where(x => !source.Contains(x, comparer)).ToList();
            target.RemoveAll(missing.Contains);
            return missing;
        }

        /// <summary>
        /// Copies the values of the matching source items into the target items: copy(targetItem, sourceItem).
        /// </summary>
        public static void UpdateValuesFrom<T>(this List<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Action<T, T> copy)
        {
            // Each target item is copied from every matching source item in turn, so with
            // duplicate matches the last one wins.
            foreach (var item in target)
            {
                foreach (var sourceItem in source.Where(x => comparer.Equals(item, x)))
                {
                    copy(item, sourceItem);
                }
            }
        }

        public static void AddNew<T>(this List<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            // ToList first so target is not read while it grows. Duplicates inside source are all
            // added.
            target.AddRange(source.Where(x => !target.Contains(x, comparer)).ToList());
        }
    }
}
