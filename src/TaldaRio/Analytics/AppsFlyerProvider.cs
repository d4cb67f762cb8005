/*
 * Init sets up the SDK from the global settings, the key and then the app id, before it tracks the
 * launch.
 */
using System.Collections.Generic;

namespace TaldaRio.Analytics {
	// Install attribution (AppsFlyer): tracks the launch and forwards the generic analytics events.
	public class AppsFlyerProvider : AnalyticProvider<AppsFlyerProvider> {
		public override IAnalyticProvider Init(TalsavikAnalytics handler) {
			AppsFlyer.setAppsFlyerKey(GameController.GetGlobalString("tracking.appsflyer.dev_key"));
			AppsFlyer.setAppID(GameController.GetGlobalString("tracking.appsflyer.app_id"));
			AppsFlyer.trackAppLaunch();
			return this;
		}

		public override void RegisterEvent(AnalyticsEvent analyticsEvent) {
			var values = new Dictionary<string, string>();
			foreach(KeyValuePair<string, object> parameter in analyticsEvent.parameters) {
				// Each parameter value becomes text, with null as an empty string, because
				// trackRichEvent takes a string dictionary.
				values[parameter.Key] = parameter.Value == null ? string.Empty : parameter.Value.ToString();
			}

			AppsFlyer.trackRichEvent(analyticsEvent.eventName, values);
		}
	}
}
