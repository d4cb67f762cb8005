// Stand-in for the deltaDNA Unity SDK (namespace deltaDNA: DDNA, Settings, ClientInfo, EventBuilder): keeps the settings
// and records the events it is given while started; sends nothing.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace deltaDNA
{
    public class EventBuilder
    {
        public Dictionary<string, object> Params { get; } = new Dictionary<string, object>();

        public EventBuilder AddParam(string key, object value)
        {
            Params[key] = value;
            return this;
        }
    }

    public class Settings
    {
        public bool DebugMode { get; set; }
        public bool OnFirstRunSendNewPlayerEvent { get; set; } = true;
        public bool OnInitSendGameStartedEvent { get; set; } = true;
        public bool OnInitSendClientDeviceEvent { get; set; } = true;
    }

    public static class ClientInfo
    {
        public static string Platform =>
            Application.platform == RuntimePlatform.Android ? "ANDROID" : Application.platform == RuntimePlatform.IPhonePlayer ? "IOS" : "PC_CLIENT";
        public static string DeviceName => SystemInfo.deviceName;
        public static string DeviceType => SystemInfo.deviceType.ToString().ToUpperInvariant();
        public static string DeviceModel => SystemInfo.deviceModel;
        public static string OperatingSystem => Application.platform.ToString().ToUpperInvariant();
        public static string OperatingSystemVersion => SystemInfo.operatingSystem;
        public static string Manufacturer => "UNKNOWN";
        public static string TimezoneOffset => System.TimeZoneInfo.Local.BaseUtcOffset.ToString("hh");
        public static string LanguageCode => CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        public static string Locale => CultureInfo.CurrentCulture.Name.Replace('-', '_');
    }

    public class DDNA
    {
        public static DDNA Instance { get; } = new DDNA();

        public Settings Settings { get; } = new Settings();
        public string ClientVersion { get; set; }
        public string PushNotificationToken { get; set; }
        public string AndroidRegistrationID { get; set; }
        public bool HasStarted { get; private set; }
        public List<KeyValuePair<string, EventBuilder>> RecordedEvents { get; } = new List<KeyValuePair<string, EventBuilder>>();

        /// <summary>
        /// All four arguments are ignored in this stub, unlike the deltaDNA SDK, which uses them to
        /// reach its servers; starting only sets HasStarted, and no event is recorded for the
        /// OnInit and OnFirstRun settings.
        /// </summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            HasStarted = true;
        }

        public void StopSDK()
        {
            HasStarted = false;
        }

        public void RecordEvent(string eventName, EventBuilder eventParams)
        {
            if (HasStarted)
            {
                RecordedEvents.Add(new KeyValuePair<string, EventBuilder>(eventName, eventParams));
            }
        }
    }
}
