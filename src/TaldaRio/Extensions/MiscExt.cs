using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using XUPorterJSON;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// JSON and color parsing helpers.
    /// </summary>
    public static class MiscExt
    {
        public static Hashtable FromJSONString(this string json)
        {
            return json.hashtableFromJson();
        }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this Hashtable hash)
        {
            var result = new Dictionary<TKey, TValue>();
            foreach (DictionaryEntry entry in hash)
                result[(TKey)Convert.ChangeType(entry.Key, typeof(TKey), CultureInfo.InvariantCulture)] = (TValue)Convert.ChangeType(entry.Value, typeof(TValue), CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>
        /// The hex digits of a color, upper case, without '#' or "0x".
        /// </summary>
        public static string TrimHexColor(string color)
        {
            var hex = (color ?? string.Empty).Trim().TrimStart('#').ToUpperInvariant();
            return hex.StartsWith("0X") ? hex.Substring(2) : hex;
        }

        /// <summary>
        /// The color of "RRGGBB" or "RRGGBBAA" hex digits, or defaultColor.
        /// </summary>
        public static Color HexToColor(string hex, Color defaultColor)
        {
            uint rgba;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
                return defaultColor;
            if (hex.Length == 6)
                rgba = (rgba << 8) | 0xFF;
            return new Color((rgba >> 24) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
        }

        /// <summary>
        /// The color of an HTML color ("#RRGGBB" or "#RRGGBBAA"), or defaultColor.
        /// </summary>
        public static Color HexToColorHTML(string color, Color defaultColor)
        {
            return HexToColor(TrimHexColor(color), defaultColor);
        }
    }
}
