/*
 * Converts JSON text into plain .NET values with System.Text.Json. Deserialize parses the text,
 * and ToValue walks the element tree recursively, building dictionaries, lists, strings, numbers,
 * booleans and nulls. Serialize goes the other way through JsonSerializer.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace TaldaRio.FacebookSDK.MiniJSON
{
    // JSON as Dictionary<string, object> and List<object>, integers as long and other numbers as double; null when not JSON.
    public static class Json
    {
        public static object Deserialize(string json)
        {
            // JsonDocument.Parse would throw ArgumentNullException for null, which the
            // JsonException catch does not take, so null is answered here.
            if (json == null)
                return null;

            try
            {
                using (var document = JsonDocument.Parse(json))
                {
                    // The whole tree is copied into new objects before the document is disposed,
                    // so nothing returned depends on it.
                    return ToValue(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj);
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject())
                        dictionary[property.Name] = ToValue(property.Value);
                    return dictionary;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in element.EnumerateArray())
                        list.Add(ToValue(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    // 42 gives long 42; 42.5, or an integer too large for long, gives a double.
                    return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
