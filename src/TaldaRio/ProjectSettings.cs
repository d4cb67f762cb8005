/*
 * Holds the game's build configuration as nested entry objects under one BaseSettings instance.
 * The most-used values are exposed through static getters, each of which calls GetInstance()
 * again. Every section, sub-entry and list starts initialised, so a fresh instance has no null
 * sections. LogSettings turns provider type names into log categories only when they are
 * enumerated, and per-scene music settings are found by scene name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldaRio
{
    /// <summary>
    /// The build configuration of the game: identity, servers, platform, scenes, music, logs and analytics.
    /// </summary>
    public class ProjectSettings : BaseSettings<ProjectSettings>
    {
        public enum SupportedPlatforms
        {
            Android,
            Ios
        }

        public enum SpinnerType
        {
            Default,
            None
        }

        public class GameSettingsEntry
        {
            public string GameName;
            public string ParentName;
            public int GameVersion;
            public string GameVersionLabel;
            public GameController.EnvironmentType Environment;
            public string GameHost;
            public string CDNUrl;
            public string PlatformLabel;
            public string PaymentPlatform;
            public string PaymentEndpoint;
            public string UPID;
            public int PropertiesVersionCode;

            public int MaxActiveDownloads;
            public float PurgeRate;
            public int MemCacheSize;

            public int MaxRounds;
            public int MaxPointsRounds;
            public int MinCoinsGame;

            /// <summary>
            /// Sub-entries start non-null so that paths such as
            /// GameSettings.CloneSettings.AffiliateId in IsAffiliate can be read without checks.
            /// </summary>
            public LogSettingsEntry LogSettings = new LogSettingsEntry();
            public AnalyticsSettingsEntry AnalyticsSettings = new AnalyticsSettingsEntry();
            public PushNotificationsEntry PushNotifications = new PushNotificationsEntry();
            public CloneSettingsEntry CloneSettings = new CloneSettingsEntry();
        }

        public class LogSettingsEntry
        {
            /// <summary>
            /// Type names of the ILogCatProviders whose categories the game logs.
            /// </summary>
            public List<string> Providers = new List<string>();

            /// <summary>
            /// An iterator: every enumeration resolves the type names again and creates new
            /// provider instances, so listing the categories twice builds the providers twice.
            /// </summary>
            public IEnumerable<LogCatItem> LogCategories
            {
                get
                {
                    foreach (var providerName in Providers)
                    {
                        // Type.GetType with a name that is not assembly-qualified searches only
                        // the calling assembly and mscorlib, so providers in other assemblies need
                        // their assembly-qualified name; a name that does not resolve is skipped
                        // after the warning.
                        var providerType = Type.GetType(providerName);
                        if (providerType == null)
                        {
                            PSLog.W(CommonLogCategories.Core)(PSLog.Format("Unknown log category provider {0}", providerName));
                            continue;
                        }
                        // Each provider type needs a public parameterless constructor, and
                        // GetCategories must return an enum type, because Enum.GetValues throws
                        // for any other type.
                        var provider = (ILogCatProvider)Activator.CreateInstance(providerType);
                        // Yields one LogCatItem per enum value, built from the provider's default
                        // enabled state, PSLog.ToLogHash of the value and the value's name.
                        foreach (Enum category in Enum.GetValues(provider.GetCategories()))
                            yield return new LogCatItem(provider.IsDefaultEnabled(category), PSLog.ToLogHash(category), category.ToString());
                    }
                }
            }
        }

        public class AnalyticsSettingsEntry
        {
            public bool EnableAnalytics;
            public bool EnableCrashReporting;
        }

        public class PushNotificationsEntry
        {
            public string GoogleConsoleProjectId;
        }

        public class CloneSettingsEntry
        {
            public string AffiliateId;
        }

        public class PlatformSettingsEntry
        {
            public string BundleVersion;
        }

        public class MusicSettingsEntry
        {
            public float DefaultBackgroundVolume;
            public string BackgroundMusicPath;
            public string GameBackgroundMusicPath;
        }

        public class SceneItemSettingsEntry
        {
            public string SceneName;
            public float DefaultBackgroundVolume;
            public string BackgroundMusic;
        }

        public class SceneSettingsEntry
        {
            public string LoginSceneName;
            public string LobbySceneName;
            public string GameSceneName;
            public string TabletGameSceneName;
            public string AspectRatio4x3GameSceneName;
            /// <summary>
            /// Per-scene music overrides, searched by GetSceneSettings.
            /// </summary>
            public List<SceneItemSettingsEntry> Scenes = new List<SceneItemSettingsEntry>();
        }

        public class FacebookSettingsEntry
        {
            public string AppId;
            public string GraphAPIVersion;
            /// <summary>
            /// Comma-separated read permissions asked at login.
            /// </summary>
            public string LoginPermissions;
        }

        /// <summary>
        /// The static getters dereference these sections directly, so they rely on the sections
        /// staying non-null.
        /// </summary>
        public GameSettingsEntry GameSettings = new GameSettingsEntry();
        public PlatformSettingsEntry PlatformSettings = new PlatformSettingsEntry();
        public MusicSettingsEntry MusicSettings = new MusicSettingsEntry();
        public SceneSettingsEntry SceneSettings = new SceneSettingsEntry();
        public FacebookSettingsEntry FacebookSettings = new FacebookSettingsEntry();

        /// <summary>
        /// False for a clone of another game (ParentName), which loads the clone's global properties.
        /// </summary>
        public bool IsOriginal;

        /// <summary>
        /// An affiliate id that is null or empty both mean the game is not an affiliate.
        /// </summary>
        public bool IsAffiliate
        {
            get { return !string.IsNullOrEmpty(GameSettings.CloneSettings.AffiliateId); }
        }

        /// <summary>
        /// Each static getter calls GetInstance() again instead of caching a value, so it reflects
        /// the current instance.
        /// </summary>
        public static string GetGameName() { return GetInstance().GameSettings.GameName; }

        public static string GetParentName() { return GetInstance().GameSettings.ParentName; }

        /// <summary>
        /// The resources of the game (false) or of the game it is a clone of (true).
        /// </summary>
        public static string GetResourceFolder(bool parent) { return parent ? GetParentName() : GetGameName(); }

        public static int GetGameVersion() { return GetInstance().GameSettings.GameVersion; }

        public static string GetGameVersionLabel() { return GetInstance().GameSettings.GameVersionLabel; }

        public static GameController.EnvironmentType GetEnvironment() { return GetInstance().GameSettings.Environment; }

        public static string GetGameHost() { return GetInstance().GameSettings.GameHost; }

        /// <summary>
        /// For example, gameName "Bingo" and kind "banner" give "&lt;CDN
        /// base&gt;/welcome/Bingo/banner.png"; the base comes from UriUtils.GetCDNUrl, not from the
        /// CDNUrl field here.
        /// </summary>
        public static string GetCDNWelcomeUrl(string gameName, string kind)
        {
            return string.Format("{0}/welcome/{1}/{2}.png", UriUtils.GetCDNUrl(), gameName, kind);
        }

        public static string GetPlatformLabel() { return GetInstance().GameSettings.PlatformLabel; }

        public static PlatformSettingsEntry GetPlatformSettings() { return GetInstance().PlatformSettings; }

        public static string GetPaymentPlatform() { return GetInstance().GameSettings.PaymentPlatform; }

        public static string GetPaymentEndpoint() { return GetInstance().GameSettings.PaymentEndpoint; }

        public static string GetUPID() { return GetInstance().GameSettings.UPID; }

        public static string GetFacebookAppId() { return GetInstance().FacebookSettings.AppId; }

        public static string GetFacebookGraphAPIVersion() { return GetInstance().FacebookSettings.GraphAPIVersion; }

        public static SceneItemSettingsEntry GetSceneSettings(string sceneName)
        {
            // Returns the first entry whose SceneName matches exactly, with case-sensitive
            // matching, or null when none matches; later duplicates are ignored.
            return GetInstance().SceneSettings.Scenes.FirstOrDefault(s => s.SceneName == sceneName);
        }
    }
}
