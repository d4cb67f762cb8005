/*
 * Seven UI type values with lowercase names. SCROLL here and UIAction.SCROLL share the text
 * "scroll" but are distinct, unequal objects.
 */
namespace TaldaRio.Analytics {
    public class UIType : StringEnum {
        private UIType(string name) : base(name) { }

        public static readonly UIType BUTTON = new UIType("button");
        public static readonly UIType SCENE = new UIType("scene");
        public static readonly UIType POPUP = new UIType("popup");
        public static readonly UIType WEBVIEW = new UIType("webview");
        public static readonly UIType AVATAR = new UIType("avatar");
        public static readonly UIType SCROLL = new UIType("scroll");
        public static readonly UIType NONE = new UIType("none");
    }
}
