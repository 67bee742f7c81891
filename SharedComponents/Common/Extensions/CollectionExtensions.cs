using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedComponents.Common.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Collection is null or has no item
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // Null counts as empty, so HasItems on null returns false instead of throwing.
            return source == null || !source.Any();
        }

        /// <summary>
        /// Collection has at least one item
        /// </summary>
        public static bool HasItems<T>(this IEnumerable<T> source)
        {
            return !source.IsEmpty();
        }

        /// <summary>
        /// Minimal selected value, default when the collection has no item
        /// </summary>
        public static TResult MinOrDefault<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            // An empty source gives default (0 for numbers), which cannot be told from a real
            // minimum of 0. The source is enumerated twice, and a null source throws.
            return source.Any() ? source.Min(selector) : default;
        }

        /// <summary>
        /// Splits the collection into lists of batchSize items
        /// </summary>
        public static IEnumerable<List<T>> GetBatches<T>(this IEnumerable<T> source, int batchSize)
        {
            // The last batch holds the rest, e.g. 10 items in batches of 4 give 4, 4 and 2. A
            // batchSize below 1 throws ArgumentOutOfRangeException.
            return source.Chunk(batchSize).Select(x => x.ToList());
        }
    }
}
