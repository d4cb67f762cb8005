/*
 * Sends game analytics to the DeltaDNA SDK through the shared DeltaDNAProxy, turning the common
 * analytics event types into EventBuilder parameters. Init hooks login completion to start the SDK
 * and GameController's destruction to stop it. Starting needs a global enable flag, a positive
 * player ID, and a key plus collect and engage URLs from global strings. After a start the
 * provider sends its own game-started and client-device events. UI, special-offer and generic
 * events then go through SendEvent, which adds the platform parameter before recording. The
 * started flag gates every send, so events that arrive before a successful start are logged and
 * dropped.
 */
using UnityEngine;
using System.Collections.Generic;
using deltaDNA;
using TaldaRio.Analytics;
using System;

namespace TaldaRio.DeltaDNA {
	public class DeltaDNAProvider : AnalyticProvider<DeltaDNAProvider> {
		/// <summary>
		/// Event names and parameter keys written into recorded events. Changing one changes the
		/// name the SDK records.
		/// </summary>
		private const string UI_INTERACTION_EVENT_NAME = "uiInteraction";
		private const string GAME_STARTED_EVENT_NAME = "gameStarted";
		private const string CLIENT_DEVICE_EVENT_NAME = "clientDevice";
		private const string SPECIAL_OFFER_EVENT_NAME = "specialOfferButton";
		private const string ARGUMENT_UI_ACTION = "UIAction";
		private const string ARGUMENT_UI_TIME = "uiTime";
		private const string ARGUMENT_USER_TYPE = "userType";
		private const string ARGUMENT_USER_LEVEL = "userLevel";
		private const string ARGUMENT_UI_NAME = "UIName";
		private const string ARGUMENT_UI_LOCATION = "UILocation";
		private const string ARGUMENT_ID_OBJECT = "idObject";
		private const string ARGUMENT_DESC_OBJECT = "descObject";
		private const string ARGUMENT_UI_TYPE = "UIType";
		private const string ARGUMENT_USER_COINS = "userCoins";
		private const string ARGUMENT_USER_CREDITS = "userCredits";
		private const string ARGUMENT_PLATFORM = "platform";
		private const string ARGUMENT_USER_COUNTRY = "userCountry";
		private const string ARGUMENT_CLIENT_VERSION = "clientVersion";
		private const string ARGUMENT_PUSH_NOTIFICATION_TOKEN = "pushNotificationToken";
		private const string ARGUMENT_ANDROID_REGISTRATION_ID = "androidRegistrationID";
		private const string ARGUMENT_USER_LOCALE = "userLocale";
		private const string ARGUMENT_DEVICE_NAME = "deviceName";
		private const string ARGUMENT_DEVICE_TYPE = "deviceType";
		private const string ARGUMENT_HARDWARE_VERSION = "hardwareVersion";
		private const string ARGUMENT_OPERATING_SYSTEM = "operatingSystem";
		private const string ARGUMENT_OPERATING_SYSTEM_VERSION = "operatingSystemVersion";
		private const string ARGUMENT_MANUFACTURER = "manufacturer";
		private const string ARGUMENT_TIMEZONE_OFFSET = "timezoneOffset";
		private const string ARGUMENT_USER_LANGUAGE = "userLanguage";
		private const string ARGUMENT_SPECIAL_OFFER_INTERACTION = "specialOfferInteractionType";

		/// <summary>
		/// Player-prefs key that is read and cleared by TriggerDefaultEvents on each successful SDK
		/// start.
		/// </summary>
		private static readonly string PF_KEY_FIRST_RUN = "DDSDK_FIRST_RUN";
		
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Tracking;

		/// <summary>
		/// Shared proxy instance, fetched when the provider is constructed.
		/// </summary>
		private DeltaDNAProxy proxy = Singleton<DeltaDNAProxy>.Instance;
		/// <summary>
		/// True between a successful StartSdk and the next StopSdk, and checked before any event is
		/// recorded.
		/// </summary>
		private bool started = false;
		/// <summary>
		/// Player ID the SDK was last started with. Later logins compare against it to detect a
		/// different player.
		/// </summary>
		private long prevId = 0;
		private TalsavikAnalytics handler;

		public DeltaDNAProvider() { }

		/// <summary>
		/// The SDK is not started here, only once login completes. The method returns itself so the
		/// caller can add it to the provider list.
		/// </summary>
		public override IAnalyticProvider Init(TalsavikAnalytics handler) {
			PersistentSingleton<GameController>.Instance.OnLoginCompleted += OnLoginCompleted;
			PersistentSingleton<GameController>.Instance.OnSingletonDestroyed += OnApplicationQuit;
			this.handler = handler;
			
			return this;
		}

		private void OnLoginCompleted() {
			StartSdk();

			PSLog.L(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] SDK started", proxy.Name));
		}

		private void OnApplicationQuit() {
			PSLog.L(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] Stopping SDK", proxy.Name));
			StopSdk();
		}

		/// <summary>
		/// Runs on every login. A repeat login with the same ID leaves the running SDK alone, while
		/// a different ID stops it and starts again with the new one. With the flag off nothing
		/// happens and started keeps its value.
		/// </summary>
		void StartSdk() {
			var enabled = GameController.GetGlobalFlag("tracking.deltadna.enabled");
			if(!enabled)
				return;

			var id = PersistentSingleton<GameController>.Instance.Client.GetPlayerTalsavikId();

			if(started) {
				if(id == prevId)
					return;
				else
					StopSdk();
			}

			var isDev = Debug.isDebugBuild;
			// Debug builds read the key_dev global string and release builds read key_pro. The
			// collect and engage URLs are the same for both.
			var env = isDev ? "dev" : "pro";
			var key = GameController.GetGlobalString("tracking.deltadna.key_" + env);
			var collectUrl = GameController.GetGlobalString("tracking.deltadna.collect_url");
			var engageUrl = GameController.GetGlobalString("tracking.deltadna.engage_url");
			
			// Any failed check leaves started false, so every later send is dropped until a login
			// passes all checks.
			if(Check(env, key, collectUrl, engageUrl, id)) {
				proxy.DebugMode = isDev;
				proxy.ClientVersion = ProjectSettings.GetPlatformSettings().BundleVersion;
				PSLog.D(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] DebugMode = {1}", proxy.Name, proxy.DebugMode));
				PSLog.D(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] ClientVersion = {1}", proxy.Name, proxy.ClientVersion));
				
				// DeltaDNA
				// we handle this manually
				proxy.OnFirstRunSendNewPlayerEvent = false; 
				proxy.OnInitSendGameStartedEvent = false;
				proxy.OnInitSendClientDeviceEvent = false;

				// The numeric player ID becomes the SDK user ID string. started and prevId are set
				// only after the start call returns, so an exception there leaves the provider
				// marked as stopped.
				proxy.StartSdk(key, collectUrl, engageUrl, id.ToString());
				started = true;
				prevId = id;

				TriggerDefaultEvents();
			}
		}

		/// <summary>
		/// Does nothing unless started, which lets both the quit hook and the player-switch path in
		/// StartSdk call it.
		/// </summary>
		void StopSdk() {
			if(started) {
				proxy.Map(instance => instance.StopSdk());
				started = false;
			}
		}

		/// <summary>
		/// Checks run in order and only the first failure is logged. For example, ID 0 returns
		/// false before the key is looked at.
		/// </summary>
		bool Check(string env, string key, string collectUrl, string engageUrl, long id) {
			if(id <= 0) {
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] Invalid Talsavik ID: {1}", proxy.Name, id));

				return false;
			}

			if(string.IsNullOrEmpty(key)) {
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] key_{1} not found", proxy.Name, env));

				return false;
			}

			if(string.IsNullOrEmpty(collectUrl)) {
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] collect_url not found", proxy.Name));

				return false;
			}

			if(string.IsNullOrEmpty(engageUrl)) {
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] engage_url not found", proxy.Name));

				return false;
			}

			return true;
		}

		/// <summary>
		/// Common send path for the default events and all Register methods. It adds the platform
		/// parameter to the caller's builder itself rather than to a copy.
		/// </summary>
		public void SendEvent(string name, EventBuilder eventBuilder = null) {
			if(!started) {
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] SDK not started", proxy.Name));

				return;
			}

			// Automatically create event builder if it wasn't created
			if(eventBuilder == null)
				eventBuilder = new EventBuilder();

			AddPlatformParameter(eventBuilder);

			// Send the event
			proxy.Map(instance => 
			{
				instance.RecordEvent(name, eventBuilder);

				PSLog.D(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] Sent event: {1}", proxy.Name, name));
			});
		}

		void AddPlatformParameter(EventBuilder eventBuilder) {
			// The platform enum name in upper case, for example Ios becomes IOS.
			eventBuilder.AddParam(ARGUMENT_PLATFORM, proxy.Platform.ToString().ToUpperInvariant());
		}

		void TriggerDefaultEvents() {
			// The first-run value defaults to 1 when absent and is set to 0 on the first start, so
			// only that first start reads 1.
			if(Prefs.Get<int>(PF_KEY_FIRST_RUN, 1, false) > 0) {
				Prefs.Set(PF_KEY_FIRST_RUN, 0, false, true);
			}

			// Sent after every successful start, including a restart for a new player ID, because
			// the SDK's own start-up events are switched off above.
			SendGameStartedEvent();
			SendClientDeviceEvent();
		}

		void SendGameStartedEvent() {
			// Missing push identifiers only produce warnings. The event is still sent with the
			// empty values.
			if(proxy.Platform == ProjectSettings.SupportedPlatforms.Ios && string.IsNullOrEmpty(proxy.PushNotificationToken))
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] No Apple push notification token set, sending push notifications to iOS devices will be unavailable.", proxy.Name));

			if(proxy.Platform == ProjectSettings.SupportedPlatforms.Android && string.IsNullOrEmpty(proxy.AndroidRegistrationID))
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] No Android registration id set, sending push notifications to Android devices will be unavailable.", proxy.Name));

			var builder = new EventBuilder()
							.AddParam(ARGUMENT_CLIENT_VERSION, proxy.ClientVersion)
							.AddParam(ARGUMENT_PUSH_NOTIFICATION_TOKEN, proxy.PushNotificationToken)
							.AddParam(ARGUMENT_ANDROID_REGISTRATION_ID, proxy.AndroidRegistrationID)
							.AddParam(ARGUMENT_USER_LOCALE, proxy.Locale);

			AddUserCreditsAndCoinsParameters(builder);

			SendEvent(GAME_STARTED_EVENT_NAME, builder);
		}

		void SendClientDeviceEvent() {
			var builder = new EventBuilder()
							.AddParam(ARGUMENT_DEVICE_NAME, proxy.DeviceName)
							.AddParam(ARGUMENT_DEVICE_TYPE, proxy.DeviceType)
							.AddParam(ARGUMENT_HARDWARE_VERSION, proxy.DeviceModel)
							.AddParam(ARGUMENT_OPERATING_SYSTEM, proxy.OperatingSystem)
							.AddParam(ARGUMENT_OPERATING_SYSTEM_VERSION, proxy.OperatingSystemVersion)
							.AddParam(ARGUMENT_MANUFACTURER, proxy.Manufacturer)
							.AddParam(ARGUMENT_TIMEZONE_OFFSET, proxy.TimezoneOffset)
							.AddParam(ARGUMENT_USER_LANGUAGE, proxy.LanguageCode);

			AddUserCreditsAndCoinsParameters(builder);

			SendEvent(CLIENT_DEVICE_EVENT_NAME, builder);
		}

		/// <summary>
		/// Built only after the started check, so no player lookups happen while the SDK is down.
		/// </summary>
		public override void RegisterUIEvent(UIAnalyticsEvent uiAnalyticsEvent) {
			if(!started) {
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] SDK not started", proxy.Name));

				return;
			}

			var builder = new EventBuilder();
			AddUIEventParameters(uiAnalyticsEvent, builder);
			AddUserTypeAndLevelParameters(builder);
			AddUserCreditsAndCoinsParameters(builder);

			SendEvent(UI_INTERACTION_EVENT_NAME, builder);
		}

		/// <summary>
		/// Adds only the fields that are set, leaving out empty strings and NONE enum values. A
		/// popup event, for example, gets UIName, UIType and UIAction, but UILocation only if the
		/// event has one.
		/// </summary>
		private void AddUIEventParameters(UIAnalyticsEvent uiAnalyticsEvent, EventBuilder builder) {
			if(!string.IsNullOrEmpty(uiAnalyticsEvent.WidgetName)) {
				builder.AddParam(ARGUMENT_UI_NAME, uiAnalyticsEvent.WidgetName);
			}

			if(uiAnalyticsEvent.Type != UIType.NONE) {
				builder.AddParam(ARGUMENT_UI_TYPE, uiAnalyticsEvent.Type.ToString());
			}

			if(uiAnalyticsEvent.Action != UIAction.NONE) {
				builder.AddParam(ARGUMENT_UI_ACTION, uiAnalyticsEvent.Action.ToString());
			}

			if(!string.IsNullOrEmpty(uiAnalyticsEvent.Location)) {
				builder.AddParam(ARGUMENT_UI_LOCATION, uiAnalyticsEvent.Location);
			}

			if(uiAnalyticsEvent.Time != UITime.NONE) {
				builder.AddParam(ARGUMENT_UI_TIME, uiAnalyticsEvent.Time.ToString());
			}

			if(!string.IsNullOrEmpty(uiAnalyticsEvent.ObjectId)) {
				builder.AddParam(ARGUMENT_ID_OBJECT, uiAnalyticsEvent.ObjectId);
			}

			if(!string.IsNullOrEmpty(uiAnalyticsEvent.ObjectDesc)) {
				builder.AddParam(ARGUMENT_DESC_OBJECT, uiAnalyticsEvent.ObjectDesc);
			}
		}

		/// <summary>
		/// Adds nothing when there is no GameClient instance, so events built before the client
		/// exists go out without coin and credit values.
		/// </summary>
		private void AddUserCreditsAndCoinsParameters(EventBuilder builder) {
			if((PersistentSingleton<GameClient>.Instance == null)) {
				return;
			}
					 
			var userVariables = PersistentSingleton<GameClient>.Instance.Player.UserVariables;

			builder.AddParam(ARGUMENT_USER_COINS, userVariables.Coins)
				   .AddParam(ARGUMENT_USER_CREDITS, userVariables.Credits);
		}

		private void AddUserTypeAndLevelParameters(EventBuilder builder) {
			// Reads the player from GameClient directly. userType is "A" when TestABIsPlayerA()
			// returns true and "B" otherwise.
			var userVariables = PersistentSingleton<GameClient>.Instance.Player.UserVariables;

			builder.AddParam(ARGUMENT_USER_TYPE, userVariables.TestABIsPlayerA() ? "A" : "B")
				   .AddParam(ARGUMENT_USER_LEVEL, userVariables.Level);
		}

		public override void RegisterSpecialOfferEvent(SpecialOfferEvent specialOfferEvent) {
			if(!started) {
				PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("[{0}] SDK not started", proxy.Name));

				return;
			}
			
			// Special-offer events carry the interaction type, user type and level, but no coins
			// or credits.
			var builder = new EventBuilder().AddParam(ARGUMENT_SPECIAL_OFFER_INTERACTION, specialOfferEvent.InteractionType.ToString());
			AddUserTypeAndLevelParameters(builder);

			SendEvent(SPECIAL_OFFER_EVENT_NAME, builder);
		}

		/// <summary>
		/// Copies each generic parameter into the builder unchanged. There is no started check
		/// here; SendEvent logs and drops the event when the SDK is not running.
		/// </summary>
		public override void RegisterEvent(AnalyticsEvent analyticsEvent) {
			var builder = new EventBuilder();
			foreach(KeyValuePair<string, object> parameter in analyticsEvent.parameters) {
				builder.AddParam(parameter.Key, parameter.Value);
			}

			SendEvent(analyticsEvent.eventName, builder);
		}
	}
}
