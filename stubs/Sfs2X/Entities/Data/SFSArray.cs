// Stand-in for the SmartFoxServer 2X client API: ISFSArray/SFSArray, a list of typed values that enumerates the raw values.
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public interface ISFSArray : IEnumerable
    {
        int Count { get; }
        bool IsNull(int index);
        int Size();
        string GetDump();
        string GetDump(bool format);
        SFSDataWrapper GetWrappedElementAt(int index);
        object GetElementAt(int index);
        void RemoveElementAt(int index);
        bool GetBool(int index);
        byte GetByte(int index);
        short GetShort(int index);
        int GetInt(int index);
        long GetLong(int index);
        float GetFloat(int index);
        double GetDouble(int index);
        string GetUtfString(int index);
        bool[] GetBoolArray(int index);
        ByteArray GetByteArray(int index);
        short[] GetShortArray(int index);
        int[] GetIntArray(int index);
        long[] GetLongArray(int index);
        float[] GetFloatArray(int index);
        double[] GetDoubleArray(int index);
        string[] GetUtfStringArray(int index);
        ISFSArray GetSFSArray(int index);
        ISFSObject GetSFSObject(int index);
        void AddNull();
        void AddBool(bool value);
        void AddByte(byte value);
        void AddShort(short value);
        void AddInt(int value);
        void AddLong(long value);
        void AddFloat(float value);
        void AddDouble(double value);
        void AddUtfString(string value);
        void AddBoolArray(bool[] value);
        void AddByteArray(ByteArray value);
        void AddShortArray(short[] value);
        void AddIntArray(int[] value);
        void AddLongArray(long[] value);
        void AddFloatArray(float[] value);
        void AddDoubleArray(double[] value);
        void AddUtfStringArray(string[] value);
        void AddSFSArray(ISFSArray value);
        void AddSFSObject(ISFSObject value);
        void Add(SFSDataWrapper value);
    }

    public class SFSArray : ISFSArray
    {
        private readonly List<SFSDataWrapper> data = new List<SFSDataWrapper>();

        public static SFSArray NewInstance() => new SFSArray();

        public int Count => data.Count;
        public IEnumerator GetEnumerator()
        {
            foreach (var wrapper in data)
                yield return wrapper.Data;
        }

        public bool IsNull(int index) => index >= data.Count || data[index].Data == null;
        public int Size() => data.Count;
        public string GetDump() => GetDump(true);
        /// <summary>
        /// The format flag is ignored here, so GetDump(), GetDump(false) and ToString all give the
        /// same text from SFSWire.Dump; the SmartFoxServer library pretty-prints the dump only when
        /// format is true.
        /// </summary>
        public string GetDump(bool format) => SFSWire.Dump(new SFSDataWrapper(SFSDataType.SFS_ARRAY, this));
        public override string ToString() => GetDump(false);
        public SFSDataWrapper GetWrappedElementAt(int index) => data[index];
        public object GetElementAt(int index) => data[index].Data;
        public void RemoveElementAt(int index) => data.RemoveAt(index);

        public bool GetBool(int index) => (bool)data[index].Data;
        public byte GetByte(int index) => (byte)data[index].Data;
        public short GetShort(int index) => (short)data[index].Data;
        public int GetInt(int index) => (int)data[index].Data;
        public long GetLong(int index) => (long)data[index].Data;
        public float GetFloat(int index) => (float)data[index].Data;
        public double GetDouble(int index) => (double)data[index].Data;
        public string GetUtfString(int index) => (string)data[index].Data;
        public bool[] GetBoolArray(int index) => (bool[])data[index].Data;
        public ByteArray GetByteArray(int index) => (ByteArray)data[index].Data;
        public short[] GetShortArray(int index) => (short[])data[index].Data;
        public int[] GetIntArray(int index) => (int[])data[index].Data;
        public long[] GetLongArray(int index) => (long[])data[index].Data;
        public float[] GetFloatArray(int index) => (float[])data[index].Data;
        public double[] GetDoubleArray(int index) => (double[])data[index].Data;
        public string[] GetUtfStringArray(int index) => (string[])data[index].Data;
        public ISFSArray GetSFSArray(int index) => (ISFSArray)data[index].Data;
        public ISFSObject GetSFSObject(int index) => (ISFSObject)data[index].Data;

        public void AddNull() => Add(new SFSDataWrapper(SFSDataType.NULL, null));
        public void AddBool(bool value) => Add(new SFSDataWrapper(SFSDataType.BOOL, value));
        public void AddByte(byte value) => Add(new SFSDataWrapper(SFSDataType.BYTE, value));
        public void AddShort(short value) => Add(new SFSDataWrapper(SFSDataType.SHORT, value));
        public void AddInt(int value) => Add(new SFSDataWrapper(SFSDataType.INT, value));
        public void AddLong(long value) => Add(new SFSDataWrapper(SFSDataType.LONG, value));
        public void AddFloat(float value) => Add(new SFSDataWrapper(SFSDataType.FLOAT, value));
        public void AddDouble(double value) => Add(new SFSDataWrapper(SFSDataType.DOUBLE, value));
        public void AddUtfString(string value) => Add(new SFSDataWrapper(SFSDataType.UTF_STRING, value));
        public void AddBoolArray(bool[] value) => Add(new SFSDataWrapper(SFSDataType.BOOL_ARRAY, value));
        public void AddByteArray(ByteArray value) => Add(new SFSDataWrapper(SFSDataType.BYTE_ARRAY, value));
        public void AddShortArray(short[] value) => Add(new SFSDataWrapper(SFSDataType.SHORT_ARRAY, value));
        public void AddIntArray(int[] value) => Add(new SFSDataWrapper(SFSDataType.INT_ARRAY, value));
        public void AddLongArray(long[] value) => Add(new SFSDataWrapper(SFSDataType.LONG_ARRAY, value));
        public void AddFloatArray(float[] value) => Add(new SFSDataWrapper(SFSDataType.FLOAT_ARRAY, value));
        public void AddDoubleArray(double[] value) => Add(new SFSDataWrapper(SFSDataType.DOUBLE_ARRAY, value));
        public void AddUtfStringArray(string[] value) => Add(new SFSDataWrapper(SFSDataType.UTF_STRING_ARRAY, value));
        public void AddSFSArray(ISFSArray value) => Add(new SFSDataWrapper(SFSDataType.SFS_ARRAY, value));
        public void AddSFSObject(ISFSObject value) => Add(new SFSDataWrapper(SFSDataType.SFS_OBJECT, value));
        public void Add(SFSDataWrapper value) => data.Add(value);
    }
}
