using TaldaRio.Extensions;

namespace TaldaRio {
    /// <summary>
    /// The seasonal theme a campaign command sets. A theme moves remote graphics and logos under themes/&lt;theme&gt;/ and
    /// may bring its own background music (global property themes.&lt;theme&gt;.music).
    /// </summary>
    public class ThemeManager : Singleton<ThemeManager, SingletonNoFeatures> {
        private string theme = string.Empty;

        public bool IsReady { get; private set; }

        public string CurrentBackgroundMusic {
            get { return theme.IsEmpty () ? string.Empty : GameController.GetGlobalString ("themes." + theme + ".music"); }
        }

        public static bool ShouldThemeOverrideBackgroundMusic () {
            return !Instance.CurrentBackgroundMusic.IsEmpty ();
        }

        protected override void Initialize () {
            base.Initialize ();
            IsReady = true;
        }

        public void UpdateTheme (string newTheme) {
            PSLog.L (CommonLogCategories.Core).Invoke (PSLog.Format ("Theme: {0}", newTheme));
            theme = newTheme;
            GameController.GetCurrentScene ().Map (s => s.RefreshBackgroundMusic ());
        }

        public string GetResourcePath (string resourceName) {
            return theme.IsEmpty () ? resourceName : Utils.CombinePaths ("themes", theme, resourceName);
        }

        public string GetLogoPath (string kind) {
            return GetResourcePath (Utils.CombinePaths ("logos", kind));
        }
    }
}
