/*
 * Base for analytics providers: Create makes a T with its parameterless constructor and returns
 * what Init gives back. Each Register method does nothing unless a subclass overrides it.
 */
namespace TaldaRio.Analytics {
	public abstract class AnalyticProvider<T> : IAnalyticProvider where T : AnalyticProvider<T>, new() {
		public static IAnalyticProvider Create(TalsavikAnalytics handler) {
			return new T().Init(handler);
		}

		public virtual IAnalyticProvider Init(TalsavikAnalytics handler) {
			return this;
		}

		public virtual void RegisterEvent(AnalyticsEvent analyticsEvent) { }

		public virtual void RegisterUIEvent(UIAnalyticsEvent uiAnalyticsEvent) { }

		public virtual void RegisterSpecialOfferEvent(SpecialOfferEvent specialOfferEvent) { }
	}
}
