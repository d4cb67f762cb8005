/*
 * Exposes the deltaDNA SDK through a singleton, so callers never touch DDNA.Instance directly. The
 * settings properties read and write DDNA.Instance.Settings, the device properties read
 * ClientInfo, and StartSdk, StopSdk and RecordEvent forward their arguments unchanged to the SDK.
 */
using System;
using deltaDNA;

namespace TaldaRio.DeltaDNA {
	// Facade over the deltaDNA SDK: its settings, the device info it reports and the calls the provider makes.
	public class DeltaDNAProxy : Singleton<DeltaDNAProxy> {
		/// <summary>
		/// Returns the inherited name member.
		/// </summary>
		public string Name { get { return name; } }

		/// <summary>
		/// Nothing is cached, so each setter writes straight into the SDK's own settings and each
		/// getter reads them back.
		/// </summary>
		public bool DebugMode {
			get { return DDNA.Instance.Settings.DebugMode; }
			set { DDNA.Instance.Settings.DebugMode = value; }
		}

		public string ClientVersion {
			get { return DDNA.Instance.ClientVersion; }
			set { DDNA.Instance.ClientVersion = value; }
		}

		public bool OnFirstRunSendNewPlayerEvent {
			get { return DDNA.Instance.Settings.OnFirstRunSendNewPlayerEvent; }
			set { DDNA.Instance.Settings.OnFirstRunSendNewPlayerEvent = value; }
		}

		public bool OnInitSendGameStartedEvent {
			get { return DDNA.Instance.Settings.OnInitSendGameStartedEvent; }
			set { DDNA.Instance.Settings.OnInitSendGameStartedEvent = value; }
		}

		public bool OnInitSendClientDeviceEvent {
			get { return DDNA.Instance.Settings.OnInitSendClientDeviceEvent; }
			set { DDNA.Instance.Settings.OnInitSendClientDeviceEvent = value; }
		}

		public ProjectSettings.SupportedPlatforms Platform {
			get {
				ProjectSettings.SupportedPlatforms platform;
				// The platform string is parsed case-insensitively. If it matches no member,
				// TryParse leaves the enum's default value, which is 0.
				Enum.TryParse(ClientInfo.Platform, true, out platform);
				return platform;
			}
		}

		/// <summary>
		/// These values come straight from the SDK and ClientInfo on each read.
		/// </summary>
		public string PushNotificationToken { get { return DDNA.Instance.PushNotificationToken; } }
		public string AndroidRegistrationID { get { return DDNA.Instance.AndroidRegistrationID; } }
		public string Locale { get { return ClientInfo.Locale; } }
		public string DeviceName { get { return ClientInfo.DeviceName; } }
		public string DeviceType { get { return ClientInfo.DeviceType; } }
		public string DeviceModel { get { return ClientInfo.DeviceModel; } }
		public string OperatingSystem { get { return ClientInfo.OperatingSystem; } }
		public string OperatingSystemVersion { get { return ClientInfo.OperatingSystemVersion; } }
		public string Manufacturer { get { return ClientInfo.Manufacturer; } }
		public string TimezoneOffset { get { return ClientInfo.TimezoneOffset; } }
		public string LanguageCode { get { return ClientInfo.LanguageCode; } }

		public void StartSdk(string envKey, string collectUrl, string engageUrl, string userId) {
			// The environment key, the collect and engage URLs and the user id are passed to
			// StartSDK as given.
			DDNA.Instance.StartSDK(envKey, collectUrl, engageUrl, userId);
		}

		public void StopSdk() {
			DDNA.Instance.StopSDK();
		}

		public void RecordEvent(string eventName, EventBuilder eventParams) {
			// The event builder is handed to the SDK as it is, so its parameters are the ones the
			// caller set.
			DDNA.Instance.RecordEvent(eventName, eventParams);
		}
	}
}
