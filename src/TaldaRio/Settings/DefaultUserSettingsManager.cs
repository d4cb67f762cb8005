/*
 * Keeps the settings table in memory and loads it on first access through Values from the
 * preference of the logged user. SetInt changes only memory. SyncSettings writes the whole table
 * as JSON to PlayerPrefs at once, without forcing a disk flush.
 */
using System;
using System.Collections;

namespace TaldaRio.Settings
{
    /// <summary>
    /// User settings kept in the preferences of the logged user, as one table of values.
    /// </summary>
    public class DefaultUserSettingsManager : Singleton<DefaultUserSettingsManager, SingletonNoFeatures>, ISettingsManager
    {
        private const string USER_SETTINGS_PREF = "user.settings";

        private Hashtable settings;

        private Hashtable Values
        {
            get
            {
                if (settings == null)
                    LoadLocalSettings();
                return settings;
            }
        }

        public void LoadLocalSettings()
        {
            // The ?? covers a null result from the JSON parse; an unreadable value already falls
            // back to the empty table inside Prefs.Get.
            settings = Prefs.Get(USER_SETTINGS_PREF, new Hashtable(), false) ?? new Hashtable();
        }

        /// <summary>
        /// Saves the settings (SaveOnly: nothing is read back).
        /// </summary>
        public void SyncSettings(SyncSettingsState state, Action<bool> onFinished)
        {
            Prefs.Set(USER_SETTINGS_PREF, Values, false, true);
            PSLog.L(CommonLogCategories.UserSettings)(PSLog.Format("User settings saved: {0}", state));
            if (onFinished != null)
                onFinished(true);
        }

        public int GetInt(string key, int defaultValue)
        {
            // Values read back from JSON may not be boxed ints, so they are converted rather than
            // cast; a non-numeric value makes Convert throw.
            return Values.ContainsKey(key) ? Convert.ToInt32(Values[key]) : defaultValue;
        }

        public void SetInt(string key, int value)
        {
            Values[key] = value;
        }
    }
}
