/*
 * Assembles a UIAnalyticsEvent through chained setters, each storing one field and returning the
 * builder. Action, time and type start at their NONE values, while the string fields stay null
 * until set. The location comes either verbatim from SetUILocation or derived by SetUIPath, and
 * whichever runs last wins. Build copies the current values into a new object, so later setter
 * calls don't change events already built.
 */
using System;
using System.Text.RegularExpressions;

namespace TaldaRio.Analytics {
    public class UIAnalyticsEventBuilder {
        /// <summary>
        /// Applies only to locations derived from a path. SetUILocation stores its text uncut.
        /// </summary>
        private const int MAX_LOCATION_LENGTH = 72;
        
        private UIAction action = UIAction.NONE;
        private UITime time = UITime.NONE;
        private string location;
        private UIType uiType = UIType.NONE;
        private string widgetName;
        private string objectId;
        private string objectDesc;

        public UIAnalyticsEventBuilder() { }

        public UIAnalyticsEventBuilder SetUIAction(UIAction action) {
            this.action = action;
            return this;
        }

        public UIAnalyticsEventBuilder SetUITime(UITime time) {
            this.time = time;
            return this;
        }

        public UIAnalyticsEventBuilder SetUILocation(string location) {
            this.location = location;
            return this;
        }

        public UIAnalyticsEventBuilder SetUIPath(string path) {
            location = GetLocationFromPath(path);
            return this;
        }

        private string GetLocationFromPath(string path) {
            // The group captures the letters and spaces inside "Anchor (...)", e.g. "Root/Anchor
            // (Main Menu)/Button" gives "Main Menu". A null path throws here.
            var match = Regex.Match(path, @"Anchor [(]([a-zA-Z ]*)[)]");
            if (match.Groups.Count > 1) {
                return match.Groups[1].Value;
            }

            // Fallback: a path over 72 characters is cut to its first 72, e.g. 100 characters
            // become 72. Shorter paths are returned whole.
            if (path.Length > MAX_LOCATION_LENGTH) {
                return path.Substring(0, MAX_LOCATION_LENGTH);
            }

            return path;
        }

        public UIAnalyticsEventBuilder SetUIType(UIType uiType) {
            this.uiType = uiType;
            return this;
        }

        public UIAnalyticsEventBuilder SetWidgetName(string widgetName) {
            this.widgetName = widgetName;
            return this;
        }

        public UIAnalyticsEventBuilder SetObjectId(string objectId) {
            this.objectId = objectId;
            return this;
        }

        public UIAnalyticsEventBuilder SetObjectDesc(string objectDesc) {
            this.objectDesc = objectDesc;
            return this;
        }

        /// <summary>
        /// The StringEnum values are shared static objects, so events compare them by reference.
        /// </summary>
        public UIAnalyticsEvent Build() {
            return new UIAnalyticsEvent() {        
                Action = action,
                Time = time,
                Location = location,
                Type = uiType,
                WidgetName = widgetName,
                ObjectId = objectId,
                ObjectDesc = objectDesc
            };
        }
    }
}
