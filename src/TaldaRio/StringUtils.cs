namespace TaldaRio
{
    public static class StringUtils
    {
        /// <summary>
        /// The text with its first letter in upper case.
        /// </summary>
        public static string Capitalize(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }
}
