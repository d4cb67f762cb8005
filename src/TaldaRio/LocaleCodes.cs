namespace TaldaRio
{
    public static class LocaleCodes
    {
        private const string FALLBACK_LOCALE_CODE = "en";

        /// <summary>
        /// The language used when the game has no texts in the device language.
        /// </summary>
        public static string GetFallbackLocaleCode()
        {
            return FALLBACK_LOCALE_CODE;
        }

        /// <summary>
        /// Chat rooms are by language, without region.
        /// </summary>
        public static string LocaleCodeChat(string localeCode)
        {
            return string.IsNullOrEmpty(localeCode) ? FALLBACK_LOCALE_CODE : localeCode.Split('_', '-')[0].ToLowerInvariant();
        }
    }
}
