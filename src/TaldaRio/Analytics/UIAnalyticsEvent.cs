/*
 * Plain data holder for one UI event. UIAnalyticsEventBuilder.Build fills all seven fields.
 */
using System;

namespace TaldaRio.Analytics {
	public class UIAnalyticsEvent {
		public UIAction Action;
		public UITime Time;
		public string Location;
		public UIType Type;
		public string WidgetName;
		public string ObjectId;
		public string ObjectDesc;
	}
}
