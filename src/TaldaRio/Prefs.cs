using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using XUPorterJSON;

namespace TaldaRio
{
    /// <summary>
    /// Typed preferences over PlayerPrefs. Values (Hashtables as JSON) are kept as strings; writes are held until
    /// Save unless saveNow. Preferences that are not global belong to the logged user.
    /// </summary>
    public static class Prefs
    {
        private static readonly Dictionary<string, string> pending = new Dictionary<string, string>();

        public static T Get<T>(string key, T defaultValue, bool global = true)
        {
            key = FullKey(key, global);
            string raw;
            if (!pending.TryGetValue(key, out raw))
            {
                if (!PlayerPrefs.HasKey(key))
                    return defaultValue;
                raw = PlayerPrefs.GetString(key);
            }

            try
            {
                if (typeof(T) == typeof(Hashtable))
                    return (T)(object)raw.hashtableFromJson();
                return (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                PSLog.W(CommonLogCategories.Core)(PSLog.Format("Invalid preference {0}: {1}", key, e.Message));
                return defaultValue;
            }
        }

        public static void Set<T>(string key, T value, bool global = true, bool saveNow = false)
        {
            var hash = value as Hashtable;
            pending[FullKey(key, global)] = hash != null ? hash.toJson() : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (saveNow)
                Save(false);
        }

        /// <summary>
        /// Writes the held values; force also flushes the preferences to disk (on quit).
        /// </summary>
        public static void Save(bool force)
        {
            foreach (var entry in pending)
                PlayerPrefs.SetString(entry.Key, entry.Value);
            pending.Clear();
            if (force)
                PlayerPrefs.Save();
        }

        private static string FullKey(string key, bool global)
        {
            return global || GameClient.Instance == null ? key : string.Format("{0}.{1}", GameClient.Instance.IdUser, key);
        }
    }
}
