/*
 * One entry point for each kind of event a provider may forward.
 */
namespace TaldaRio.Analytics {
	public interface IAnalyticProvider {
		void RegisterEvent(AnalyticsEvent analyticsEvent);
		void RegisterUIEvent(UIAnalyticsEvent uiAnalyticsEvent);
		void RegisterSpecialOfferEvent(SpecialOfferEvent specialOfferEvent);
	}
}
