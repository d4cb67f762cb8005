/*
 * Reads fields by key from data that is either a SmartFox object or a Hashtable. Each value is
 * converted with invariant-culture Convert calls, so both sources give the same typed results.
 * Subclasses keep a reference to that data rather than a copy, read it through the getters and
 * cache what they need by overriding UpdateObject, which runs on construction and on every
 * Refresh. The self-referencing type parameter lets the static factories return the subclass type.
 * Equality and hashing go by SmartFox dump text, or by reference for other data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using XUPorterJSON;

/// <summary>
/// Typed view over data sent by the server, either a SmartFox object or a JSON object (Hashtable) from the HTTP API.
/// Subclasses read their fields through the getters and cache what they need in UpdateObject.
/// </summary>
public abstract class SFSObjectWrapper<T> where T : SFSObjectWrapper<T>
{
    /// <summary>
    /// Any type other than ISFSObject or Hashtable makes every getter return its default.
    /// </summary>
    private object wrapped;
    /// <summary>
    /// Only set and read through SetDirty and IsDirty; nothing in this class sets it on its own.
    /// </summary>
    private bool dirty;

    protected SFSObjectWrapper(object obj)
    {
        wrapped = obj;
        // This runs before the subclass constructor body, so an override can rely only on the
        // wrapped data, not on fields the subclass constructor sets.
        UpdateObject();
    }

    /// <summary>
    /// Wraps obj in a new T, or returns null if there is nothing to wrap.
    /// </summary>
    public static T CreateOrNull(object obj)
    {
        // T needs a public constructor whose single argument accepts obj, or this throws; a null
        // obj never reaches it.
        return obj == null ? null : (T)Activator.CreateInstance(typeof(T), obj);
    }

    /// <summary>
    /// Wraps every element of a SmartFox array or a JSON list.
    /// </summary>
    public static List<T> CreateFromArray(object array)
    {
        var result = new List<T>();
        // Anything that is not enumerable, null included, gives an empty list. Null elements are
        // skipped, so the result can be shorter than the input.
        var elements = array as IEnumerable;
        if (elements != null)
        {
            foreach (var element in elements)
            {
                var item = CreateOrNull(element);
                if (item != null)
                    result.Add(item);
            }
        }
        return result;
    }

    /// <summary>
    /// Wraps new data sent for the same object.
    /// </summary>
    public void Refresh(object obj)
    {
        wrapped = obj;
        UpdateObject();
    }

    /// <summary>
    /// Called whenever the wrapped data changes.
    /// </summary>
    public virtual void UpdateObject()
    {
    }

    public virtual void SetDirty(bool dirty)
    {
        this.dirty = dirty;
    }

    public virtual bool IsDirty()
    {
        return dirty;
    }

    public bool ContainsKey(string key)
    {
        var sfsObject = wrapped as ISFSObject;
        if (sfsObject != null)
            return sfsObject.ContainsKey(key);
        var hash = wrapped as Hashtable;
        return hash != null && hash.ContainsKey(key);
    }

    private object GetValue(string key)
    {
        var sfsObject = wrapped as ISFSObject;
        if (sfsObject != null)
        {
            // A missing key gives no data wrapper and is read as null, the same as a null value.
            var data = sfsObject.GetData(key);
            return data == null ? null : data.Data;
        }
        var hash = wrapped as Hashtable;
        // The Hashtable indexer yields null for a missing key.
        return hash == null ? null : hash[key];
    }

    public string GetString(string key, string defaultValue = null)
    {
        var value = GetValue(key);
        // Numbers are formatted invariantly: 1.5 gives "1.5" whatever the device locale.
        return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public int GetInt(string key, int defaultValue)
    {
        return GetInt(key) ?? defaultValue;
    }

    public int? GetInt(string key)
    {
        var value = GetValue(key);
        // Doubles are rounded to even, so 2.5 gives 2 and 3.5 gives 4. Out-of-range values throw
        // OverflowException and non-numeric strings throw FormatException.
        return value == null ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    public long GetLong(string key, long defaultValue)
    {
        return GetLong(key) ?? defaultValue;
    }

    public long? GetLong(string key)
    {
        var value = GetValue(key);
        return value == null ? (long?)null : Convert.ToInt64(value, CultureInfo.InvariantCulture);
    }

    public short GetShort(string key, short defaultValue)
    {
        var value = GetValue(key);
        return value == null ? defaultValue : Convert.ToInt16(value, CultureInfo.InvariantCulture);
    }

    public byte GetByte(string key, byte defaultValue)
    {
        var value = GetValue(key);
        return value == null ? defaultValue : Convert.ToByte(value, CultureInfo.InvariantCulture);
    }

    public double GetDouble(string key, double defaultValue)
    {
        var value = GetValue(key);
        return value == null ? defaultValue : Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        var value = GetValue(key);
        // Nonzero numbers read as true, and the strings "true" or "false" in any letter case are
        // parsed; any other string throws.
        return value == null ? defaultValue : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
    }

    public TEnum GetEnum<TEnum>(string key, TEnum defaultValue)
    {
        var value = GetValue(key);
        if (value == null)
            return defaultValue;

        var name = value as string;
        if (name == null)
            return (TEnum)Enum.ToObject(typeof(TEnum), Convert.ToInt32(value, CultureInfo.InvariantCulture));

        try
        {
            // Parsing ignores letter case, and an unknown or empty name falls back to the default.
            return (TEnum)Enum.Parse(typeof(TEnum), name, true);
        }
        catch (ArgumentException)
        {
            return defaultValue;
        }
    }

    public string[] GetStringArray(string key, string[] defaultValue)
    {
        var value = GetValue(key);
        var strings = value as string[];
        // A ready string[] is returned as is. Null, a single string or any other value that is not
        // a list gives the default, and other lists are converted element by element.
        if (strings != null || !(value is IEnumerable) || value is string)
            return strings ?? defaultValue;

        var result = new List<string>();
        foreach (var element in (IEnumerable)value)
            result.Add(Convert.ToString(element, CultureInfo.InvariantCulture));
        return result.ToArray();
    }

    public int[] GetIntArray(string key, int[] defaultValue)
    {
        var value = GetValue(key);
        var ints = value as int[];
        if (ints != null || !(value is IEnumerable))
            return ints ?? defaultValue;

        var result = new List<int>();
        foreach (var element in (IEnumerable)value)
            result.Add(Convert.ToInt32(element, CultureInfo.InvariantCulture));
        return result.ToArray();
    }

    public byte[] GetByteArray(string key, byte[] defaultValue)
    {
        var value = GetValue(key);
        var byteArray = value as ByteArray;
        // A SmartFox ByteArray gives its underlying bytes.
        if (byteArray != null)
            return byteArray.Bytes;
        var bytes = value as byte[];
        if (bytes != null || !(value is IEnumerable))
            return bytes ?? defaultValue;

        var result = new List<byte>();
        foreach (var element in (IEnumerable)value)
            result.Add(Convert.ToByte(element, CultureInfo.InvariantCulture));
        return result.ToArray();
    }

    /// <summary>
    /// A nested object: an ISFSObject or, for JSON data, a Hashtable.
    /// </summary>
    public object GetObject(string key, object defaultValue = null)
    {
        var value = GetValue(key);
        // Any other type under that key, such as a string, gives the default.
        return value is ISFSObject || value is Hashtable ? value : defaultValue;
    }

    /// <summary>
    /// A nested list: an ISFSArray or, for JSON data, an ArrayList.
    /// </summary>
    public object GetCollection(string key, object defaultValue)
    {
        var value = GetValue(key);
        return value is ISFSArray || value is ArrayList ? value : defaultValue;
    }

    public void SetBool(string key, bool value)
    {
        // Writes into the wrapped data itself and does not run UpdateObject, so values cached
        // there keep their old contents.
        var sfsObject = wrapped as ISFSObject;
        if (sfsObject != null)
            sfsObject.PutBool(key, value);
        else if (wrapped is Hashtable)
            ((Hashtable)wrapped)[key] = value;
    }

    public string GetDump()
    {
        var sfsObject = wrapped as ISFSObject;
        if (sfsObject != null)
            return sfsObject.GetDump();
        var hash = wrapped as Hashtable;
        // toJson comes from the XUPorterJSON extension; when nothing is wrapped the dump is empty.
        return hash != null ? hash.toJson() : string.Empty;
    }

    /// <summary>
    /// True for the same data, given either wrapped or raw.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as SFSObjectWrapper<T>;
        var data = other != null ? other.wrapped : obj;
        if (ReferenceEquals(data, wrapped))
            return true;
        // Hashtables match only by reference; two SmartFox objects match when their dumps are the
        // same text.
        return data is ISFSObject && wrapped is ISFSObject && ((ISFSObject)data).GetDump() == GetDump();
    }

    public override int GetHashCode()
    {
        // Follows Equals: the dump text for SmartFox data, the reference hash otherwise, and 0
        // when nothing is wrapped.
        return wrapped is ISFSObject ? GetDump().GetHashCode() : wrapped == null ? 0 : wrapped.GetHashCode();
    }

    public override string ToString()
    {
        return GetDump();
    }
}
