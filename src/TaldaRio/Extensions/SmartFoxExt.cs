/*
 * Reads typed values out of SmartFox ISFSObject and ISFSArray containers, giving the caller's
 * default where there is nothing to read. The two private Value overloads fetch the raw object,
 * which is either the wrapped data under a key or the element at an index, or else null.
 * Reference-type getters cast that object with "as" and fall back to the default when it is null
 * or of another type. Number and bool getters pass it to Convert, which changes it to the
 * requested type under the invariant culture. No state is kept between calls.
 */
using System;
using System.Globalization;
using Sfs2X.Entities.Data;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// SmartFox getters that give a default when the key or index holds no value.
    /// </summary>
    public static class SmartFoxExt
    {
        private static object Value(ISFSObject obj, string key)
        {
            // A key that is not there gives a null wrapper, which becomes null here, so every
            // getter falls back to its default.
            var data = obj.GetData(key);
            return data == null ? null : data.Data;
        }

        private static object Value(ISFSArray array, int index)
        {
            // Indexes outside 0..Size()-1 give null instead of reaching GetElementAt; with three
            // elements, -1 and 3 both read as missing.
            return index < 0 || index >= array.Size() ? null : array.GetElementAt(index);
        }

        private static T Convert<T>(object value, T defaultValue)
        {
            // ChangeType lets a getter read a value stored as another number type: a long 7 read
            // by GetInt gives 7. A value that cannot be changed, such as the string "abc" read by
            // GetInt, makes ChangeType throw rather than give the default.
            return value == null ? defaultValue : (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static string GetString(this ISFSObject obj, string key, string defaultValue)
        {
            // Because of the "as" cast, a value of another type, such as an int stored under the
            // key, also yields the default.
            return Value(obj, key) as string ?? defaultValue;
        }

        public static string[] GetStringArray(this ISFSObject obj, string key, string[] defaultValue)
        {
            return Value(obj, key) as string[] ?? defaultValue;
        }

        public static int GetInt(this ISFSObject obj, string key, int defaultValue)
        {
            return Convert(Value(obj, key), defaultValue);
        }

        public static long GetLong(this ISFSObject obj, string key, long defaultValue)
        {
            return Convert(Value(obj, key), defaultValue);
        }

        public static bool GetBool(this ISFSObject obj, string key, bool defaultValue)
        {
            return Convert(Value(obj, key), defaultValue);
        }

        public static byte GetByte(this ISFSObject obj, string key, byte defaultValue)
        {
            return Convert(Value(obj, key), defaultValue);
        }

        public static short GetShort(this ISFSObject obj, string key, short defaultValue)
        {
            return Convert(Value(obj, key), defaultValue);
        }

        public static float GetFloat(this ISFSObject obj, string key, float defaultValue)
        {
            return Convert(Value(obj, key), defaultValue);
        }

        public static int[] GetIntArray(this ISFSObject obj, string key, int[] defaultValue)
        {
            return Value(obj, key) as int[] ?? defaultValue;
        }

        /// <summary>
        /// With the default left out, a missing or non-array value gives null.
        /// </summary>
        public static ISFSArray GetArray(this ISFSObject obj, string key, ISFSArray defaultValue = null)
        {
            return Value(obj, key) as ISFSArray ?? defaultValue;
        }

        public static ISFSObject GetObject(this ISFSObject obj, string key, ISFSObject defaultValue = null)
        {
            return Value(obj, key) as ISFSObject ?? defaultValue;
        }

        public static ISFSArray GetArray(this ISFSArray array, int index, ISFSArray defaultValue)
        {
            return Value(array, index) as ISFSArray ?? defaultValue;
        }

        public static ISFSObject GetObject(this ISFSArray array, int index, ISFSObject defaultValue)
        {
            return Value(array, index) as ISFSObject ?? defaultValue;
        }

        public static string GetString(this ISFSArray array, int index, string defaultValue)
        {
            return Value(array, index) as string ?? defaultValue;
        }

        public static string[] GetStringArray(this ISFSArray array, int index, string[] defaultValue)
        {
            return Value(array, index) as string[] ?? defaultValue;
        }

        public static long GetLong(this ISFSArray array, int index, long defaultValue)
        {
            return Convert(Value(array, index), defaultValue);
        }

        public static byte GetByte(this ISFSArray array, int index, byte defaultValue)
        {
            return Convert(Value(array, index), defaultValue);
        }

        public static short GetShort(this ISFSArray array, int index, short defaultValue)
        {
            return Convert(Value(array, index), defaultValue);
        }
    }
}
