/*
 * Collects an event name and key/value parameters through chained calls, then wraps them in an
 * AnalyticsEvent. Build hands over the builder's own dictionary by reference, so parameters added
 * after Build also show up in the built event.
 */
using System.Collections.Generic;

namespace TaldaRio.Analytics {
    public class AnalyticsEvent {
        public Dictionary<string, object> parameters;
        public string eventName;

        public AnalyticsEvent(string eventName, Dictionary<string, object> parameters) {
            this.eventName = eventName;
            this.parameters = parameters;
        }
    }

    public class AnalyticsEventBuilder {
        private Dictionary<string, object> parameters;
        private string eventName;
        public AnalyticsEventBuilder() {
            parameters = new Dictionary<string, object>();
        }

        /// <summary>
        /// A repeated key overwrites the earlier value instead of throwing, as Dictionary.Add alone
        /// would. A null key throws from ContainsKey.
        /// </summary>
        public AnalyticsEventBuilder AddParameter(string key, object value) {
            if (parameters.ContainsKey(key)) {
                parameters[key] = value;
            } else {
                parameters.Add(key, value);
            }
            return this;
        }

        public AnalyticsEventBuilder SetEventName(string eventName) {
            this.eventName = eventName;
            return this;
        }

        /// <summary>
        /// The event name is null unless SetEventName ran first.
        /// </summary>
        public AnalyticsEvent Build() {
            return new AnalyticsEvent(eventName, parameters);
        }
    }
}
