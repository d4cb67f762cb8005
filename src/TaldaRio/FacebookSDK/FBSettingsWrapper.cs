/*
 * Exposes the Facebook SDK's settings flags as read-only static properties, each read straight
 * from FacebookSettings on every access.
 */
using Facebook.Unity.Settings;

namespace TaldaRio.FacebookSDK
{
    public static class FBSettingsWrapper
    {
        public static bool Cookie { get { return FacebookSettings.Cookie; } }
        public static bool Logging { get { return FacebookSettings.Logging; } }
        public static bool Status { get { return FacebookSettings.Status; } }
        public static bool Xfbml { get { return FacebookSettings.Xfbml; } }
        public static bool FrictionlessRequests { get { return FacebookSettings.FrictionlessRequests; } }
    }
}
