using System.Collections.Generic;
using System.Linq;
using Splat;

namespace ValsaNix.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Iterates over a <see cref="IEnumerable"/>
        /// </summary>
        /// <param name="enumeration"></param>
        /// <param name="func"></param>
        /// <param name="breakOnFirst">Breaks iteration if <see cref="TResult"/> is not null (or in Generic if the <see cref="TResult"/> is not default(T)</param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        /// <exception cref="NullReferenceException"></exception>
        public static IEnumerable<TResult> ForEach<T, TResult>(this IEnumerable<T> enumeration,
            System.Func<T, TResult> func, bool breakOnFirst = false)
        {
            // Any failure, including one thrown by func, is logged as fatal and rethrown as
            // NullReferenceException wrapping the original.
            try
            {
                // Results are collected eagerly, so func runs for every item before anything is
                // returned, unlike a lazy Select.
                var resultList = new List<TResult>();

                foreach (var item in enumeration)
                {
                    var result = func(item);
                    resultList.Add(result);
                    // Stops at the first non-null result and drops earlier null results, so the
                    // returned sequence holds at most that one value.
                    if (breakOnFirst && result != null) return resultList.Where(c => c != null);
                }

                return resultList;
            }
            catch (System.Exception e)
            {
                LogHost.Default.Fatal(e, e.Message);
                throw new System.NullReferenceException(e.Message, e);
            }
        }

        /// <summary>
        /// Iterates over a <see cref="IEnumerable"/>
        /// </summary>
        /// <param name="enumeration"></param>
        /// <param name="action"></param>
        /// <typeparam name="T"></typeparam>
        /// <exception cref="NullReferenceException"></exception>
        public static void ForEach<T>(this IEnumerable<T> enumeration, System.Action<T> action)
        {
            // Any exception from the source or the action is logged as fatal and rethrown wrapped
            // in NullReferenceException.
            try
            {
                foreach (var item in enumeration)
                {
                    action(item);
                }
            }
            catch (System.Exception e)
            {
                LogHost.Default.Fatal(e, e.Message);
                throw new System.NullReferenceException(e.Message, e);
            }
        }

        /// <summary>
        /// Groups items by position, so [[1,2],[3,4,5]] gives [[1,3],[2,4],[5]]; ragged rows yield
        /// shorter groups rather than failing.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Transposed<T>(this IEnumerable<IEnumerable<T>> list) =>
            list.SelectMany(inner =>
                    inner.Select((item, index) => new {item, index}))
                .GroupBy(i => i.index, i => i.item)
                .Select(g => g);

        /// <summary>
        /// Lets callers enumerate a possibly null sequence; null gives an empty sequence instead of
        /// throwing.
        /// </summary>
        public static IEnumerable<T> Safe<T>(this IEnumerable<T> source)
        {
            if (source is null)
                yield break;

            foreach (T item in source)
            {
                yield return item;
            }
        }
    }
}
