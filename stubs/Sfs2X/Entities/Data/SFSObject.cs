// Stand-in for the SmartFoxServer 2X client API: ISFSObject/SFSObject, a key-ordered map of typed values.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        bool IsNull(string key);
        bool ContainsKey(string key);
        bool RemoveElement(string key);
        string[] GetKeys();
        int Size();
        string GetDump();
        string GetDump(bool format);
        string ToJson();
        SFSDataWrapper GetData(string key);
        bool GetBool(string key);
        byte GetByte(string key);
        short GetShort(string key);
        int GetInt(string key);
        long GetLong(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        bool[] GetBoolArray(string key);
        ByteArray GetByteArray(string key);
        short[] GetShortArray(string key);
        int[] GetIntArray(string key);
        long[] GetLongArray(string key);
        float[] GetFloatArray(string key);
        double[] GetDoubleArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSArray GetSFSArray(string key);
        ISFSObject GetSFSObject(string key);
        void PutNull(string key);
        void PutBool(string key, bool value);
        void PutByte(string key, byte value);
        void PutShort(string key, short value);
        void PutInt(string key, int value);
        void PutLong(string key, long value);
        void PutFloat(string key, float value);
        void PutDouble(string key, double value);
        void PutUtfString(string key, string value);
        void PutBoolArray(string key, bool[] value);
        void PutByteArray(string key, ByteArray value);
        void PutShortArray(string key, short[] value);
        void PutIntArray(string key, int[] value);
        void PutLongArray(string key, long[] value);
        void PutFloatArray(string key, float[] value);
        void PutDoubleArray(string key, double[] value);
        void PutUtfStringArray(string key, string[] value);
        void PutSFSArray(string key, ISFSArray value);
        void PutSFSObject(string key, ISFSObject value);
        void Put(string key, SFSDataWrapper value);
    }

    public class SFSObject : ISFSObject
    {
        private readonly OrderedDictionary<string, SFSDataWrapper> data = new OrderedDictionary<string, SFSDataWrapper>();

        public static SFSObject NewInstance() => new SFSObject();

        public static SFSObject NewFromJsonData(string json) => SFSWire.ReadObject(json);

        private object Value(string key) => data.TryGetValue(key, out var wrapper) ? wrapper.Data : null;

        public bool IsNull(string key) => Value(key) == null;
        public bool ContainsKey(string key) => data.ContainsKey(key);
        public bool RemoveElement(string key) => data.Remove(key);
        public string[] GetKeys() => data.Keys.ToArray();
        public int Size() => data.Count;
        public string GetDump() => GetDump(true);
        /// <summary>
        /// The format flag is ignored here, so GetDump(true) and GetDump(false) give the same text;
        /// the SmartFoxServer client lays out the dump with line breaks and indentation only when
        /// format is true.
        /// </summary>
        public string GetDump(bool format) => SFSWire.Dump(new SFSDataWrapper(SFSDataType.SFS_OBJECT, this));
        public string ToJson() => SFSWire.Write(this);
        public override string ToString() => GetDump(false);

        public SFSDataWrapper GetData(string key) => data.TryGetValue(key, out var wrapper) ? wrapper : null;
        public bool GetBool(string key) => (bool)Value(key);
        public byte GetByte(string key) => (byte)Value(key);
        public short GetShort(string key) => (short)Value(key);
        public int GetInt(string key) => (int)Value(key);
        public long GetLong(string key) => (long)Value(key);
        public float GetFloat(string key) => (float)Value(key);
        public double GetDouble(string key) => (double)Value(key);
        public string GetUtfString(string key) => (string)Value(key);
        public bool[] GetBoolArray(string key) => (bool[])Value(key);
        public ByteArray GetByteArray(string key) => (ByteArray)Value(key);
        public short[] GetShortArray(string key) => (short[])Value(key);
        public int[] GetIntArray(string key) => (int[])Value(key);
        public long[] GetLongArray(string key) => (long[])Value(key);
        public float[] GetFloatArray(string key) => (float[])Value(key);
        public double[] GetDoubleArray(string key) => (double[])Value(key);
        public string[] GetUtfStringArray(string key) => (string[])Value(key);
        public ISFSArray GetSFSArray(string key) => (ISFSArray)Value(key);
        public ISFSObject GetSFSObject(string key) => (ISFSObject)Value(key);

        public void PutNull(string key) => Put(key, new SFSDataWrapper(SFSDataType.NULL, null));
        public void PutBool(string key, bool value) => Put(key, new SFSDataWrapper(SFSDataType.BOOL, value));
        public void PutByte(string key, byte value) => Put(key, new SFSDataWrapper(SFSDataType.BYTE, value));
        public void PutShort(string key, short value) => Put(key, new SFSDataWrapper(SFSDataType.SHORT, value));
        public void PutInt(string key, int value) => Put(key, new SFSDataWrapper(SFSDataType.INT, value));
        public void PutLong(string key, long value) => Put(key, new SFSDataWrapper(SFSDataType.LONG, value));
        public void PutFloat(string key, float value) => Put(key, new SFSDataWrapper(SFSDataType.FLOAT, value));
        public void PutDouble(string key, double value) => Put(key, new SFSDataWrapper(SFSDataType.DOUBLE, value));
        public void PutUtfString(string key, string value) => Put(key, new SFSDataWrapper(SFSDataType.UTF_STRING, value));
        public void PutBoolArray(string key, bool[] value) => Put(key, new SFSDataWrapper(SFSDataType.BOOL_ARRAY, value));
        public void PutByteArray(string key, ByteArray value) => Put(key, new SFSDataWrapper(SFSDataType.BYTE_ARRAY, value));
        public void PutShortArray(string key, short[] value) => Put(key, new SFSDataWrapper(SFSDataType.SHORT_ARRAY, value));
        public void PutIntArray(string key, int[] value) => Put(key, new SFSDataWrapper(SFSDataType.INT_ARRAY, value));
        public void PutLongArray(string key, long[] value) => Put(key, new SFSDataWrapper(SFSDataType.LONG_ARRAY, value));
        public void PutFloatArray(string key, float[] value) => Put(key, new SFSDataWrapper(SFSDataType.FLOAT_ARRAY, value));
        public void PutDoubleArray(string key, double[] value) => Put(key, new SFSDataWrapper(SFSDataType.DOUBLE_ARRAY, value));
        public void PutUtfStringArray(string key, string[] value) => Put(key, new SFSDataWrapper(SFSDataType.UTF_STRING_ARRAY, value));
        public void PutSFSArray(string key, ISFSArray value) => Put(key, new SFSDataWrapper(SFSDataType.SFS_ARRAY, value));
        public void PutSFSObject(string key, ISFSObject value) => Put(key, new SFSDataWrapper(SFSDataType.SFS_OBJECT, value));
        public void Put(string key, SFSDataWrapper value) => data[key] = value;
    }
}
