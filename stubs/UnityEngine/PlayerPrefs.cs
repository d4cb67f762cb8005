// Stand-in for the Unity engine: UnityEngine.PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string file;

		// Reloaded whenever persistentDataPath points somewhere else.
		static Dictionary<string, string> Values
		{
			get
			{
				var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (path != file)
				{
					file = path;
					values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		static void Write(string key, string value)
		{
			if (value == null)
				Values.Remove(key);
			else
				Values[key] = value;
			Save();
		}

		// Every change is already written; this writes again.
		public static void Save()
		{
			var current = Values;
			File.WriteAllText(file, JsonSerializer.Serialize(current));
		}

		static string Read(string key, string kind) => Values.TryGetValue(key, out var value) && value.StartsWith(kind) ? value.Substring(kind.Length) : null;

		public static void SetInt(string key, int value) => Write(key, "int:" + value.ToString(CultureInfo.InvariantCulture));
		public static int GetInt(string key, int defaultValue = 0) => Read(key, "int:") is string value ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
		public static void SetString(string key, string value) => Write(key, "string:" + value);
		public static string GetString(string key, string defaultValue = "") => Read(key, "string:") ?? defaultValue;
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void DeleteKey(string key) => Write(key, null);

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
	}
}
