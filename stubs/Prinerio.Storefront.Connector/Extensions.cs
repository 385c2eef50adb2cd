/*
 * Stand-in for the storefront connector framework's extensions: paging a sequence into chunks,
 * and dictionary look-ups that fall back to a default or to a value made from the key.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Lazy: each chunk is filled as the caller pulls it; the last one may be shorter.
        /// </summary>
        public static IEnumerable<IReadOnlyCollection<T>> ToChunks<T>(this IEnumerable<T> source, int size)
        {
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }
            return Chunks(source, size);
        }

        private static IEnumerable<IReadOnlyCollection<T>> Chunks<T>(IEnumerable<T> source, int size)
        {
            var chunk = new List<T>(size);
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk;
                    chunk = new List<T>(size);
                }
            }
            if (chunk.Count > 0)
            {
                yield return chunk;
            }
        }
    }

    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        /// <summary>
        /// The fallback's value is returned, not added to the dictionary.
        /// </summary>
        public static TValue GetValueOr<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> fallback)
        {
            return dictionary.TryGetValue(key, out var value) ? value : fallback(key);
        }
    }
}
