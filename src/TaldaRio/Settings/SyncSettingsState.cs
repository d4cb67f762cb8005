/*
 * Sync modes passed to ISettingsManager.SyncSettings; SaveOnly is the only one.
 */
namespace TaldaRio.Settings
{
    public enum SyncSettingsState
    {
        SaveOnly
    }
}
