using System;
using System.Collections.Generic;

namespace TaldaRio
{
    public static class UriUtils
    {
        /// <summary>
        /// Root of the game's content server.
        /// </summary>
        public static string GetCDNUrl()
        {
            return ProjectSettings.GetInstance().GameSettings.CDNUrl;
        }

        /// <summary>
        /// The query arguments of uri, or null if it has none.
        /// </summary>
        public static Dictionary<string, string> TryParseQueryArgs(Uri uri, bool unescape)
        {
            string query = uri.Query.TrimStart('?');
            if (string.IsNullOrEmpty(query))
                return null;

            var args = new Dictionary<string, string>();
            foreach (var pair in query.Split('&'))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                string value = parts.Length > 1 ? parts[1] : string.Empty;
                args[parts[0]] = unescape ? Uri.UnescapeDataString(value.Replace('+', ' ')) : value;
            }
            return args;
        }
    }
}
