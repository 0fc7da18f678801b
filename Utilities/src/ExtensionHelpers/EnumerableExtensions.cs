/*
 * Null-safe helpers over collections: a null collection counts as empty, a missing key or a null
 * dictionary gives the value type's default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Utilities.ExtensionHelpers
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static int SafeCount<T>(this IEnumerable<T> source)
        {
            return source == null ? 0 : source.Count();
        }

        public static TValue SafeValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary != null && key != null && dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static void RemoveWhere<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            foreach (var item in collection.Where(predicate).ToArray())
            {
                collection.Remove(item);
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// The items' invariant text joined by the separator, e.g. 1, 2, 3 with "," give "1,2,3"
        /// and 1.5m gives "1.5" whatever the current culture.
        /// </summary>
        public static string AggregatedStringWithSeparator<T>(this IEnumerable<T> source, string separator)
        {
            return string.Join(separator, source.Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Runs the action for every item on pool threads and returns when all have run.
        /// </summary>
        public static void ParallelForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            Parallel.ForEach(source, action);
        }
    }
}
