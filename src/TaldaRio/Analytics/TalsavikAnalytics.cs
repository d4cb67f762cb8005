/*
 * Fans analytics out to a list of providers and turns app life-cycle events into UI analytics
 * events. On awake the singleton reads the analytics settings and the project ID. It then starts
 * crash reporting when that is enabled and an ID exists, fills the provider list when analytics is
 * enabled, and subscribes to travel, back-button and popup events. Each handler builds a UI event
 * and passes it to RegisterUIEvent, which forwards it to every provider in the list.
 * OnReceivedGlobalProperties can append one more provider later.
 */
using TaldaRio.DeltaDNA;
using TaldaRio.Events;
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.CrashLog;

namespace TaldaRio.Analytics {
	public class TalsavikAnalytics : PersistentSingleton<TalsavikAnalytics, HideInHierarchy> {
		public ProjectSettings.AnalyticsSettingsEntry Settings { get; private set; }
		public string UPID { get; private set; }

		/// <summary>
		/// Providers that receive every forwarded event. The list stays empty when analytics is
		/// disabled in settings, and then the Register methods loop over nothing.
		/// </summary>
		private List<IAnalyticProvider> providers = new List<IAnalyticProvider>();

		/// <summary>
		/// Settings and UPID must be assigned before Init, because Init reads both to decide on
		/// crash reporting and on providers.
		/// </summary>
		protected override void OnAwake() {
			base.OnAwake();

			Settings = BaseSettings<ProjectSettings>.GetInstance().GameSettings.AnalyticsSettings;
			UPID = ProjectSettings.GetUPID();

			Init();
		}

		private void Init() {
			// Crash reporting needs both the settings switch and a non-empty project ID. If either
			// is missing, only a warning is logged and the rest of setup still runs.
			if(Settings.EnableCrashReporting) {
				if(!string.IsNullOrEmpty(UPID)) {
					CrashReporting.Init(UPID, ProjectSettings.GetGameVersionLabel(), SystemInfo.deviceUniqueIdentifier);
				}
				else {
					Debug.LogWarning(":TalsavikAnalytics: No 'UnityProjectID' defined in ProjectSettings, no crash reports will be logged.");
				}
			}
			else {
				Debug.LogWarning(":TalsavikAnalytics: CrashReporting disabled");
			}

			// Providers are added in this order, so each event reaches the Firebase provider
			// before the DeltaDNA one.
			if(Settings.EnableAnalytics) {
				providers.Add(AnalyticProvider<FirebaseProvider>.Create(this));
				providers.Add(AnalyticProvider<DeltaDNAProvider>.Create(this));
			}

			// Subscriptions are made whether or not any provider was added, so life-cycle events
			// are still built when the list is empty.
			SubscribeToEvents();
		}

		private void SubscribeToEvents() {
			GlobalEventManager.AddListener<AppLifeCycleTravelStartedEvent>(OnTravelToSceneStarted);
			GlobalEventManager.AddListener<AppLifeCycleTravelCompletedEvent>(OnTravelToSceneCompleted);
			GlobalEventManager.AddListener<AppLifeCycleBackButtonEvent>(OnBackButton);
			GlobalEventManager.AddListener<PopupOpenedEvent>(OnPopupOpened);
			GlobalEventManager.AddListener<PopupClosedEvent>(OnPopupClosed);
		}

		private void OnTravelToSceneStarted(AppLifeCycleTravelStartedEvent e) {
			RegisterExitScene(e.OldScene);
		}

		private void OnTravelToSceneCompleted(AppLifeCycleTravelCompletedEvent e) {
			RegisterEnterScene(e.NewScene);
		}

		private void OnBackButton(AppLifeCycleBackButtonEvent e) {
			RegisterBackButton();
		}

		private void OnPopupOpened(PopupOpenedEvent e) {
			RegisterPopupOpen(e.PopupName);
		}

		private void OnPopupClosed(PopupClosedEvent e) {
			RegisterPopupClose(e.PopupName);
		}

		/// <summary>
		/// A provider added here only receives events registered after this call, and only when the
		/// global flag is set.
		/// </summary>
		public void OnReceivedGlobalProperties() {
			var enabled = GameController.GetGlobalFlag("tracking.appsflyer.enabled");
			if(enabled) {
				providers.Add(AnalyticProvider<AppsFlyerProvider>.Create(this));
			}
		}

		/// <summary>
		/// Builds a SHOW/SCENE event. The scene-name parameter is filled in by the current scene
		/// object that GameController returns.
		/// </summary>
		private void RegisterEnterScene(string scene) {
			var eventBuilder = new UIAnalyticsEventBuilder()
				.SetUIAction(UIAction.SHOW)
				.SetUIType(UIType.SCENE);
			
			GameController.GetCurrentScene().Map(currentScene => {
				currentScene.AddEventSceneNameParameter(eventBuilder);
			});

			RegisterUIEvent(eventBuilder.Build());
		}

		/// <summary>
		/// Runs on travel start with HIDE instead of SHOW. The scene name therefore comes from
		/// whatever GameController reports as current at that moment.
		/// </summary>
		private void RegisterExitScene(string scene) {
			var eventBuilder = new UIAnalyticsEventBuilder()
				.SetUIAction(UIAction.HIDE)
				.SetUIType(UIType.SCENE);
			
			GameController.GetCurrentScene().Map(currentScene => {
				currentScene.AddEventSceneNameParameter(eventBuilder);
			});

			RegisterUIEvent(eventBuilder.Build());
		}

		/// <summary>
		/// Scene events carry the scene name, while this event and the popup events carry the
		/// scene-time parameter from the current scene.
		/// </summary>
		private void RegisterBackButton() {
			var eventBuilder = new UIAnalyticsEventBuilder()
				.SetUIAction(UIAction.BACK_BUTTON)
				.SetUIType(UIType.BUTTON)
				.SetWidgetName("back_button");
			
			GameController.GetCurrentScene().Map(currentScene => {
				currentScene.AddEventSceneTimeParameter(eventBuilder);
			});

			RegisterUIEvent(eventBuilder.Build());
		}

		private void RegisterPopupOpen(string popup) {
			var eventBuilder = new UIAnalyticsEventBuilder()
				.SetUIAction(UIAction.SHOW)
				.SetUIType(UIType.POPUP)
				.SetWidgetName(popup);
			
			GameController.GetCurrentScene().Map(currentScene => {
				currentScene.AddEventSceneTimeParameter(eventBuilder);
			});

			RegisterUIEvent(eventBuilder.Build());
		}

		private void RegisterPopupClose(string popup) {
			var eventBuilder = new UIAnalyticsEventBuilder()
				.SetUIAction(UIAction.HIDE)
				.SetUIType(UIType.POPUP)
				.SetWidgetName(popup);
			
			GameController.GetCurrentScene().Map(currentScene => {
				currentScene.AddEventSceneTimeParameter(eventBuilder);
			});

			RegisterUIEvent(eventBuilder.Build());
		}

		/// <summary>
		/// Sends a deepLinkProcessed event with both URLs, a flag for a known short-link host and
		/// an equality flag. For example, identical original and resolved strings give areEqual
		/// true. Equals is called on originalUrl, so it must not be null.
		/// </summary>
		public void RegisterDeepLinkEvent(string originalUrl, string resolvedUrl) {
			var eventBuilder = new AnalyticsEventBuilder()
				.AddParameter("originalUrl", originalUrl)
				.AddParameter("resolvedUrl", resolvedUrl)
				.AddParameter("isShort", IsShortUrl(originalUrl))
				.AddParameter("areEqual", originalUrl.Equals(resolvedUrl))
				.SetEventName("deepLinkProcessed");

			RegisterEvent(eventBuilder.Build());
		}

		/// <summary>
		/// A case-insensitive substring test against a fixed set of host fragments, so a match
		/// anywhere in the URL, including the query, counts as short.
		/// </summary>
		private bool IsShortUrl(string url) {
			return url.ContainsIgnoreCase("bit.ly") ||
				url.ContainsIgnoreCase("goo.gl") ||
				url.ContainsIgnoreCase("tinyurl.com") ||
				url.ContainsIgnoreCase("//t.co/") ||
				url.ContainsIgnoreCase("youtu.be") ||
				url.ContainsIgnoreCase("ow.ly");
		}

		/// <summary>
		/// Each provider call is wrapped separately, so an exception from one provider is logged
		/// and the remaining providers still get the event.
		/// </summary>
		public void RegisterEvent(AnalyticsEvent analyticsEvent) {
			foreach(var analyticProvider in providers) {
				try {
					analyticProvider.RegisterEvent(analyticsEvent);
				}
				catch(Exception e) {
					DebugUtils.LogException(e);
				}
			}
		}

		/// <summary>
		/// Same per-provider isolation as RegisterEvent: one failing provider does not block the
		/// others.
		/// </summary>
		public void RegisterUIEvent(UIAnalyticsEvent uiAnalyticsEvent) {
			foreach(var analyticProvider in providers) {
				try {
					analyticProvider.RegisterUIEvent(uiAnalyticsEvent);
				}
				catch(Exception e) {
					DebugUtils.LogException(e);
				}
			}
		}

		/// <summary>
		/// Uses the same per-provider try/catch pattern for special-offer events.
		/// </summary>
		public void RegisterSpecialOfferEvent(SpecialOfferEvent specialOfferEvent) {
			foreach(var analyticProvider in providers) {
				try {
					analyticProvider.RegisterSpecialOfferEvent(specialOfferEvent);
				}
				catch(Exception e) {
					DebugUtils.LogException(e);
				}
			}
		}
	}
}
