/*
 * Typed getters over the Hashtables produced by JSON parsing. A missing key gives the caller's
 * default. A present value is either cast to the target type or converted with invariant culture,
 * so numbers parsed as one type can still be read as another. Enums can be given by name or by
 * number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Typed getters over JSON objects (Hashtables), with a default for missing keys.
    /// </summary>
    public static class HashtableExt
    {
        public static T Get<T>(this Hashtable hash, string key, T defaultValue = default(T))
        {
            // A missing key and a key holding null both give the default.
            var value = hash[key];
            if (value == null)
                return defaultValue;
            if (value is T)
                return (T)value;
            // For example, a double 3.7 read as int gives 4, since Convert rounds; a value that
            // cannot be converted throws.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static string GetString(this Hashtable hash, string key, string defaultValue)
        {
            return hash.Get(key, defaultValue);
        }

        public static int GetInt(this Hashtable hash, string key, int defaultValue)
        {
            return hash.Get(key, defaultValue);
        }

        public static long GetLong(this Hashtable hash, string key, long defaultValue)
        {
            return hash.Get(key, defaultValue);
        }

        public static bool GetBool(this Hashtable hash, string key, bool defaultValue)
        {
            return hash.Get(key, defaultValue);
        }

        public static Hashtable GetHash(this Hashtable hash, string key, Hashtable defaultValue = null)
        {
            // A value of any other type also gives the default.
            return hash[key] as Hashtable ?? defaultValue;
        }

        public static ArrayList GetList(this Hashtable hash, string key, ArrayList defaultValue)
        {
            return hash[key] as ArrayList ?? defaultValue;
        }

        public static List<T> GetList<T>(this Hashtable hash, string key, List<T> defaultValue)
        {
            var list = hash[key] as ArrayList;
            // Each element goes through CollectionExt.To, which converts it as Get does.
            return list == null ? defaultValue : list.To<T>();
        }

        /// <summary>
        /// An enum given by name (case ignored) or by number.
        /// </summary>
        public static T GetEnum<T>(this Hashtable hash, string key, T defaultValue)
        {
            var value = hash[key];
            if (value == null)
                return defaultValue;
            var name = value as string;
            // An unknown name gives defaultValue through ToEnum.
            if (name != null)
                return name.ToEnum(defaultValue);
            // A number gives the enum member with that value, even if no member has that value.
            return (T)Enum.ToObject(typeof(T), Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }
    }
}
