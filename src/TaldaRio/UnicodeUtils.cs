using System.Net;

namespace TaldaRio
{
    public static class UnicodeUtils
    {
        /// <summary>
        /// Decodes the HTML entities the backend sends names with (&amp;amp;, &amp;#233;...).
        /// </summary>
        public static string FromHtmlEncodeToString(string text)
        {
            return WebUtility.HtmlDecode(text);
        }
    }
}
