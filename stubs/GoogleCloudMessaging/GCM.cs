// Stand-in for the Google Cloud Messaging push plugin (its native Android side): records the settings it is given and
// registers at once with the registration id "gcm-standin:<sender id>"; sends and receives nothing.
using System;

public static class GCM
{
    public static bool NotificationsEnabled { get; private set; }
    public static string GameHost { get; private set; }
    public static string Locale { get; private set; }
    public static string Platform { get; private set; }
    public static string RegistrationId { get; private set; }

    public static void EnableNotifications(bool enabled)
    {
        NotificationsEnabled = enabled;
    }

    public static void SetGameHost(string gameHost)
    {
        GameHost = gameHost;
    }

    public static void SetLocale(string locale)
    {
        Locale = locale;
    }

    public static void SetPlatform(string platform)
    {
        Platform = platform;
    }

    public static bool Register(string senderId, Action<string> onRegistered)
    {
        RegistrationId = "gcm-standin:" + senderId;
        onRegistered(RegistrationId);
        return true;
    }

    public static void Unregister()
    {
        RegistrationId = null;
    }
}
