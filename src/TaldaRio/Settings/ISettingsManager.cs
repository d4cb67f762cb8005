using System;

namespace TaldaRio.Settings
{
    /// <summary>
    /// Keeps the user's settings.
    /// </summary>
    public interface ISettingsManager
    {
        void SyncSettings(SyncSettingsState state, Action<bool> onFinished);
        void LoadLocalSettings();
    }
}
