// Stand-in for the SmartFoxServer 2X client API: the wire format shared with stubs/GameServer.
// One message is one SFSObject written as one JSON line; every value is a pair [TYPE, value] so the types survive:
// {"key":["INT",5],"name":["UTF_STRING","x"],"st":["BYTE_ARRAY","base64"],"o":["SFS_OBJECT",{...}],"a":["SFS_ARRAY",[["LONG",1]]]}
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public static class SFSWire
    {
        public static string Write(ISFSObject obj)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream))
                WriteObject(writer, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static SFSObject ReadObject(string json)
        {
            using var document = JsonDocument.Parse(json);
            return ReadObject(document.RootElement);
        }

        public static string Dump(SFSDataWrapper wrapper)
        {
            var builder = new StringBuilder();
            Dump(builder, wrapper, "");
            return builder.ToString();
        }

        private static void Dump(StringBuilder builder, SFSDataWrapper wrapper, string indent)
        {
            var type = (SFSDataType)wrapper.Type;
            builder.Append('(').Append(type.ToString().ToLowerInvariant()).Append(") ");
            switch (wrapper.Data)
            {
                case ISFSObject obj:
                    foreach (var key in obj.GetKeys())
                    {
                        builder.Append('\n').Append(indent).Append("  ").Append(key).Append(": ");
                        Dump(builder, obj.GetData(key), indent + "  ");
                    }
                    break;
                case ISFSArray array:
                    for (int i = 0; i < array.Size(); i++)
                    {
                        builder.Append('\n').Append(indent).Append("  [").Append(i).Append("]: ");
                        Dump(builder, array.GetWrappedElementAt(i), indent + "  ");
                    }
                    break;
                case ByteArray bytes:
                    builder.Append(Convert.ToBase64String(bytes.Bytes));
                    break;
                case string text:
                    builder.Append(text);
                    break;
                case Array array:
                    builder.Append('[').Append(string.Join(", ", array.Cast<object>())).Append(']');
                    break;
                default:
                    builder.Append(wrapper.Data ?? "null");
                    break;
            }
        }

        private static void WriteObject(Utf8JsonWriter writer, ISFSObject obj)
        {
            writer.WriteStartObject();
            foreach (var key in obj.GetKeys())
            {
                writer.WritePropertyName(key);
                WriteValue(writer, obj.GetData(key));
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, SFSDataWrapper wrapper)
        {
            writer.WriteStartArray();
            writer.WriteStringValue(((SFSDataType)wrapper.Type).ToString());
            switch (wrapper.Data)
            {
                case null: writer.WriteNullValue(); break;
                case bool value: writer.WriteBooleanValue(value); break;
                case byte value: writer.WriteNumberValue(value); break;
                case short value: writer.WriteNumberValue(value); break;
                case int value: writer.WriteNumberValue(value); break;
                case long value: writer.WriteNumberValue(value); break;
                case float value: writer.WriteNumberValue(value); break;
                case double value: writer.WriteNumberValue(value); break;
                case string value: writer.WriteStringValue(value); break;
                case ByteArray value: writer.WriteBase64StringValue(value.Bytes); break;
                case ISFSObject value: WriteObject(writer, value); break;
                case ISFSArray value:
                    writer.WriteStartArray();
                    for (int i = 0; i < value.Size(); i++)
                        WriteValue(writer, value.GetWrappedElementAt(i));
                    writer.WriteEndArray();
                    break;
                case Array value:
                    JsonSerializer.Serialize(writer, value, value.GetType());
                    break;
                default: throw new ArgumentException("Unsupported SFS value " + wrapper.Data.GetType());
            }
            writer.WriteEndArray();
        }

        private static SFSObject ReadObject(JsonElement element)
        {
            var obj = new SFSObject();
            foreach (var property in element.EnumerateObject())
                obj.Put(property.Name, ReadValue(property.Value));
            return obj;
        }

        private static SFSDataWrapper ReadValue(JsonElement pair)
        {
            var type = Enum.Parse<SFSDataType>(pair[0].GetString());
            var value = pair[1];
            object data = null;
            if (value.ValueKind != JsonValueKind.Null)
            {
                switch (type)
                {
                    case SFSDataType.BOOL: data = value.GetBoolean(); break;
                    case SFSDataType.BYTE: data = value.GetByte(); break;
                    case SFSDataType.SHORT: data = value.GetInt16(); break;
                    case SFSDataType.INT: data = value.GetInt32(); break;
                    case SFSDataType.LONG: data = value.GetInt64(); break;
                    case SFSDataType.FLOAT: data = value.GetSingle(); break;
                    case SFSDataType.DOUBLE: data = value.GetDouble(); break;
                    case SFSDataType.UTF_STRING: data = value.GetString(); break;
                    case SFSDataType.BYTE_ARRAY: data = new ByteArray(value.GetBytesFromBase64()); break;
                    case SFSDataType.BOOL_ARRAY: data = value.Deserialize<bool[]>(); break;
                    case SFSDataType.SHORT_ARRAY: data = value.Deserialize<short[]>(); break;
                    case SFSDataType.INT_ARRAY: data = value.Deserialize<int[]>(); break;
                    case SFSDataType.LONG_ARRAY: data = value.Deserialize<long[]>(); break;
                    case SFSDataType.FLOAT_ARRAY: data = value.Deserialize<float[]>(); break;
                    case SFSDataType.DOUBLE_ARRAY: data = value.Deserialize<double[]>(); break;
                    case SFSDataType.UTF_STRING_ARRAY: data = value.Deserialize<string[]>(); break;
                    case SFSDataType.SFS_OBJECT: data = ReadObject(value); break;
                    case SFSDataType.SFS_ARRAY:
                        var array = new SFSArray();
                        foreach (var item in value.EnumerateArray())
                            array.Add(ReadValue(item));
                        data = array;
                        break;
                }
            }
            return new SFSDataWrapper(type, data);
        }
    }
}
