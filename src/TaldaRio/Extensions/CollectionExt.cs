using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// List, dictionary and sequence helpers.
    /// </summary>
    public static class CollectionExt
    {
        /// <summary>
        /// Adds the item unless the list has it; true if added.
        /// </summary>
        public static bool AddUnique<T>(this List<T> list, T item)
        {
            if (list.Contains(item))
                return false;
            list.Add(item);
            return true;
        }

        public static bool IsEmpty<T>(this ICollection<T> collection)
        {
            return collection.Count == 0;
        }

        public static T GetLastOrDefault<T>(this List<T> list)
        {
            return list.Count > 0 ? list[list.Count - 1] : default(T);
        }

        public static T PickRandom<T>(this List<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static IEnumerable<T> NullToEmpty<T>(this IEnumerable<T> sequence)
        {
            return sequence ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// The element with the lowest key, or defaultValue if there are none.
        /// </summary>
        public static T MinOnOrDef<T, TKey>(this IEnumerable<T> sequence, T defaultValue, Func<T, TKey> key) where TKey : IComparable<TKey>
        {
            var result = defaultValue;
            var found = false;
            TKey best = default(TKey);
            foreach (var item in sequence)
            {
                var itemKey = key(item);
                if (!found || itemKey.CompareTo(best) < 0)
                {
                    result = item;
                    best = itemKey;
                    found = true;
                }
            }
            return result;
        }

        public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Copies the other dictionary's entries into this one, replacing equal keys.
        /// </summary>
        public static void Merge<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> other)
        {
            foreach (var entry in other)
                dictionary[entry.Key] = entry.Value;
        }

        /// <summary>
        /// The list's values converted to T.
        /// </summary>
        public static List<T> To<T>(this ArrayList list)
        {
            return list.Cast<object>().Select(v => v is T ? (T)v : (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture)).ToList();
        }
    }
}
