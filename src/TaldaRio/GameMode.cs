/*
 * Wraps a server data object as a game mode definition: id, enabled state and the two rule flags
 * are read from the data on every access, while UpdateObject stores the name, player counts,
 * locale key, locales and resource path. The name is lowercased first because the default locale
 * key and the resource path both use it.
 */
using System;
using System.Linq;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

namespace TaldaRio
{
    /// <summary>
    /// Game Mode definition object.
    /// </summary>
    public class GameMode : SFSObjectWrapper<GameMode>
    {
        public int Id
        {
            get { return GetInt("id", 0); }
        }

        public string Name { get; private set; }

        public bool Enabled
        {
            get { return GetBool("enabled", true); }
        }

        public string LocaleKey { get; private set; }

        public int[] AllowedNumPlayers { get; private set; }

        /// <summary>
        /// Defines if the create private room option should allow 3 players.
        /// </summary>
        public bool ThreePlayersOnlyInPrivate
        {
            // Defaults to true when the key is absent.
            get { return GetBool("ThreePlayersOnlyInPrivate", true); }
        }

        /// <summary>
        /// When there are 3 players, there are only two leaderboard, one for each pair.
        /// </summary>
        public bool ForcePairs
        {
            get { return GetBool("ForcePairs"); }
        }

        public string[] AvailableLocales { get; private set; }

        public string ResourceName { get; private set; }

        public string RemoteResource
        {
            // Uses ResourceName, so it reflects the path built by the last UpdateObject call.
            get { return Singleton<ThemeManager, SingletonNoFeatures>.Instance.GetResourcePath(ResourceName); }
        }

        public const string REMOTE_RESOURCE = "gamemodes/{0}/{1}/{2}";

        public GameMode(Object obj)
            : base(obj)
        {}

        public override void UpdateObject()
        {
            base.UpdateObject();

            Name = GetString("name", string.Empty).ToLowerInvariant();

            // Defaults to 2 and 4 players when the key is absent.
            AllowedNumPlayers = GetIntArray("AllowedNumPlayers", new[] {2, 4});
            // Default example: name "classic" gives "GameModes.classic".
            LocaleKey = GetString("LocaleKey", string.Format("GameModes.{0}", Name));

            AvailableLocales = GetStringArray("locales", new string[0]);

            // Example: name "classic", enabled, with current locale "en" listed gives
            // "gamemodes/classic/enabled/en"; an unlisted locale uses the fallback locale code
            // instead.
            ResourceName = string.Format(
                REMOTE_RESOURCE,
                Name,
                Enabled ? "enabled" : "disabled",
                AvailableLocales.Contains(Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode)
                    ? Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode
                    : LocaleCodes.GetFallbackLocaleCode());
        }
    }
}
