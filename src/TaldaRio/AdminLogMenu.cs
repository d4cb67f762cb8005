namespace TaldaRio
{
    /// <summary>
    /// Log categories switched on or off from the admin menu; the choice is kept in the preferences.
    /// </summary>
    public static class AdminLogMenu
    {
        private const string LOG_CATEGORY_PREF = "admin.log.{0}";

        public static bool IsEnabledPref(LogCatItem logCat)
        {
            return Prefs.Get(string.Format(LOG_CATEGORY_PREF, logCat.Category), logCat.Enabled);
        }
    }
}
