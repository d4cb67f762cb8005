// Stand-in for the AppsFlyer Unity SDK (global AppsFlyer class): records the keys, launches and events it is given; sends nothing.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static string DevKey { get; private set; }
    public static string AppId { get; private set; }
    public static int Launches { get; private set; }
    public static List<KeyValuePair<string, Dictionary<string, string>>> RecordedEvents { get; } = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void setAppsFlyerKey(string key)
    {
        DevKey = key;
    }

    public static void setAppID(string appleAppId)
    {
        AppId = appleAppId;
    }

    public static void trackAppLaunch()
    {
        Launches++;
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        RecordedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues));
    }
}
