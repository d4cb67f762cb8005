// Stand-in for XUPorter's MiniJSON (XUPorterJSON.MiniJSON and MiniJsonExtensions, by onevcat, MIT), backed by System.Text.Json:
// objects as Hashtable, arrays as ArrayList, numbers as double; text that is not JSON decodes to null.
using System.Collections;
using System.Text.Json;

namespace XUPorterJSON
{
    public class MiniJSON
    {
        public static string jsonEncode(object json)
        {
            return JsonSerializer.Serialize(json);
        }

        internal static object jsonDecode(string json)
        {
            try
            {
                using (var document = JsonDocument.Parse(json))
                {
                    return ToValue(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var table = new Hashtable();
                    foreach (var property in element.EnumerateObject())
                    {
                        table[property.Name] = ToValue(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    var list = new ArrayList();
                    foreach (var item in element.EnumerateArray())
                    {
                        list.Add(ToValue(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }

    public static class MiniJsonExtensions
    {
        public static string toJson(this Hashtable obj)
        {
            return MiniJSON.jsonEncode(obj);
        }

        public static Hashtable hashtableFromJson(this string json)
        {
            return json == null ? null : MiniJSON.jsonDecode(json) as Hashtable;
        }
    }
}
