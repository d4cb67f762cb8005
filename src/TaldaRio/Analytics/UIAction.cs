/*
 * Seven UI action values whose ToString gives lowercase names such as "back_button". The private
 * constructor allows no other instances.
 */
namespace TaldaRio.Analytics {
	public class UIAction : StringEnum {
        private UIAction(string name) : base(name) { }

		public static readonly UIAction CLICK = new UIAction("click");
        public static readonly UIAction SHOW = new UIAction("show");
        public static readonly UIAction HIDE = new UIAction("hide");
        public static readonly UIAction SCROLL = new UIAction("scroll");
        public static readonly UIAction BACK_BUTTON = new UIAction("back_button");
        public static readonly UIAction UPDATE = new UIAction("update");
        /// <summary>
        /// UIAnalyticsEventBuilder starts with this value when no action is set.
        /// </summary>
        public static readonly UIAction NONE = new UIAction("none");
    }
}
