/*
 * Holds string helpers plus a query-string builder. BuildURL appends the parameters that ToUrl
 * escapes and joins, using "?" or "&" depending on whether the url already has a query. The other
 * methods are small wrappers over framework string calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// String and URL helpers.
    /// </summary>
    public static class StringExt
    {
        public static string Copy(this string text)
        {
            // Builds a new instance from the characters, so the result has the same content but is
            // a different reference; null stays null.
            return text == null ? null : new string(text.ToCharArray());
        }

        /// <summary>
        /// The text as a format filled with args; without args it is taken as it is.
        /// </summary>
        public static string Format(this string format, object[] args)
        {
            // Without args the braces are not parsed, so a text holding literal braces comes back
            // unchanged; with args, string.Format treats them as placeholders.
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        public static bool IsEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool EqualsIgnoreCase(this string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool EndsWith(this string text, string[] suffixes, StringComparison comparison)
        {
            // An empty suffixes array gives false.
            return suffixes.Any(s => text.EndsWith(s, comparison));
        }

        public static string ToTitleCase(this string text)
        {
            // TextInfo.ToTitleCase leaves words that are entirely upper case as they are, so "NEW
            // game" gives "NEW Game".
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text);
        }

        public static string Repeat(this string text, int count)
        {
            var builder = new StringBuilder();
            // A count of zero or less gives an empty string.
            for (int i = 0; i < count; i++)
                builder.Append(text);
            return builder.ToString();
        }

        public static string[] ToLower(this string[] texts)
        {
            return texts.Select(t => t.ToLowerInvariant()).ToArray();
        }

        public static Uri TryParseUri(this string text)
        {
            Uri uri;
            // Only absolute URIs count; a relative text such as "/path" gives null.
            return Uri.TryCreate(text, UriKind.Absolute, out uri) ? uri : null;
        }

        /// <summary>
        /// The url with the parameters added to its query.
        /// </summary>
        public static string BuildURL(this string url, Dictionary<string, string> parameters = null)
        {
            if (parameters == null || parameters.Count == 0)
                return url;
            // Example: url "{GameHost}/a?x=1" with {"b": "c d"} gives "{GameHost}/a?x=1&b=c%20d";
            // if the url had no "?", the pair would start with "?" instead.
            return url + (url.Contains("?") ? "&" : "?") + parameters.ToUrl();
        }

        /// <summary>
        /// The parameters as a URL query (escaped name=value pairs joined by '&amp;').
        /// </summary>
        public static string ToUrl(this Dictionary<string, string> parameters)
        {
            // A null value gives "name="; pairs come in the dictionary's enumeration order.
            return string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)).ToArray());
        }

        public static StringBuilder AppendLineFormat(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendFormat(format, args).AppendLine();
        }
    }
}
