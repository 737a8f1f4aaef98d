/*
 * Provides list helpers: appending an item into a fresh copy, optionally skipping duplicates, and
 * shuffling a list in place using a per-thread random source.
 */
using System.Collections.Generic;
using ValsaNix.ViewModels.Settings.About;

namespace ValsaNix.Extensions
{
    public static class IListExtensions
    {
        public static IList<T> AddNewItem<T>(this IList<T> list, T item, bool ignoreDuplicates = false)
        {
            // When the item is skipped, the caller gets back the same instance, not a copy.
            if (ignoreDuplicates && list.Contains(item))
                return list;

            // Copies before appending, so the caller's list is left unchanged.
            return new List<T>(list) {item};
        }

        /// <summary>
        /// Shuffles the element order of the specified list.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            var count = list.Count;
            while (count > 1)
            {
                --count;
                // Fisher–Yates step: with 3 items, index is drawn from 0..2 and swapped into slot
                // 2, then from 0..1 for slot 1.
                var index = ThreadSafeRandom.ThisThreadsRandom.Next(count + 1);
                var value = list[index];
                list[index] = list[count];
                list[count] = value;
            }
        }
    }
}
