/*
 * Singleton network hub of the client: it owns the SmartFox connection, turns its SmartFox
 * callbacks into ServerCommand objects on a queue, and hands those commands to subscribers from
 * the update loop, so game code reacts there instead of inside network callbacks. FixedUpdate
 * pumps smartfox.ProcessEvents, whose handlers enqueue commands; OnUpdate then dispatches them to
 * listeners registered per event name through RegisterServerListener and the Subscribe helpers,
 * and a command with no listener stays queued. Outgoing traffic goes through the Request methods,
 * which build SFSObject parameters and send them with SendExtensionRequest only while both the
 * HTTP client and SmartFox report a connection. It also tracks the client-to-server clock offset,
 * login data, reconnection through ReconnectMutex, game modes read from global properties, a
 * persisted player-id cache, and an admin command queue drained from OnUpdate for admin players.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Entities.Invitation;
using Sfs2X.Entities.Match;
using Sfs2X.Logging;
using TaldaRio.Tournaments;
using TaldaRio.UI.UITypes;
using PriroVio;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// The game client is the core entity of the game. Any game spec will create a game client to handle SFS communication and other tasks.
    /// </summary>
    public class GameClient : PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>, IUpdateHandler
    {
        /// <summary>
        /// Fallback popup name returned by GetLoadingPopupPath when no mode-specific loading popup
        /// exists.
        /// </summary>
        public const string DEFAULT_LOADING_POPUP_NAME = "PopupLoading";
        /// <summary>
        /// Fallback prefab path returned by GetLoginSceneGamePrefabPath; mode-specific variants are
        /// this path with the title-cased mode name appended.
        /// </summary>
        public const string DEFAULT_LOGIN_PREFAB_NAME = "Prefabs/Scenes/LoginPrefab";

        /// <summary>
        /// Tutorial steps codes
        /// </summary>
        public const string LOBBY_TUTORIAL_USER_INFO = "lobbyscene.tutorial.userinfo";
        public const string LOBBY_TUTORIAL_DAILY_BONUS = "lobbyscene.tutorial.dailybonus";
        public const string LOBBY_TUTORIAL_BOTTOM_BUTTONS = "lobbyscene.tutorial.bottom";

        /// <summary>
        /// Currently supported delete currency reasons
        /// Note: keep this up to date with TalsaVik-Server
        /// </summary>
        public const string DEL_CURRENCY_TIPS = "tipsStewardess";

        /// <summary>
        /// Sentinel for "no mode": Prefs.Get returns it when nothing is stored, LastGameModeId
        /// turns any negative stored value into the default mode id, and LastGameMode skips the
        /// lookup for it.
        /// </summary>
        public const int INVALID_GAME_MODE = -1;
        /// <summary>
        /// Name of the global properties set that holds the game mode list and the default mode
        /// dictionary read by InitGameModes and GetDefaultGameMode.
        /// </summary>
        private const string GAME_MODES_PROPERTIES = "gamemodes_properties";
        private const string GAME_MODES_PROP = "gamemodes";
        private const string GAME_MODES_DEFAULT_INDEX_PROP = "defaultmode";
        /// <summary>
        /// Prefs key under which LastGameModeId persists the chosen mode id between sessions.
        /// </summary>
        private const string LAST_GAME_MODE_PROP = "lastmode";

        /// <summary>
        /// Key for the chat locale setting; only declared here and read elsewhere.
        /// </summary>
        public const string GAME_CHAT_LOCALE_PROP = "game.chat.locale";

        // Bundles properties
        public const string BUDNLE_PROPERTIES = "bundle_properties_v2";
        public const string BUNDLE_CONFIG_PROP = "bundle_config";
        /// <summary>
        /// Master bundle name meant to be passed to GetMasterBundle, which looks it up as
        /// "bundle_config.initial".
        /// </summary>
        public const string BUNDLE_INITIAL_MASTER_BUNDLE_NAME = "initial";
        /// <summary>
        /// Set by OnInitialBundleDownloaded; stays null until that callback has run.
        /// </summary>
        public AssetBundleManager.MasterBundleConfig InitialMasterBundle;

        /// <summary>
        /// Memo for LastGameMode; the LastGameModeId setter clears it whenever the stored id
        /// actually changes, so the next read looks the mode up again.
        /// </summary>
        private GameMode cachedLastGameMode = null;
        /// <summary>
        /// Persisted id of the last selected game mode; reads and writes go straight to Prefs on
        /// every access, with no in-memory copy.
        /// </summary>
        public int LastGameModeId
        {
            get
            {
                // A missing pref yields INVALID_GAME_MODE (-1).
                int lastModeId = Prefs.Get(LAST_GAME_MODE_PROP, INVALID_GAME_MODE);
                // Any negative stored id is replaced by the server-configured default, so this
                // getter only returns a negative value if GetDefaultGameMode itself does.
                return (lastModeId < 0 ? GetDefaultGameMode() : lastModeId);
            }
            set
            {
                // Compares against the current effective id (the getter, which may already be the
                // default), so setting the same id keeps the cached GameMode; the value is written
                // to Prefs either way.
                if (LastGameModeId != value)
                    //Clear cache
                    cachedLastGameMode = null;
                Prefs.Set(LAST_GAME_MODE_PROP, value);
            }
        }

        /// <summary>
        /// Resolves LastGameModeId to a GameMode from GameModes and memoizes it; GameModes must
        /// already be set by OnInitialSetupFinished before this is read.
        /// </summary>
        public GameMode LastGameMode
        {
            get
            {
                if (cachedLastGameMode == null)
                {
                    int lastId = LastGameModeId;
                    // A stored id that no longer matches any server mode, for example a mode
                    // removed from the list, gives null here and triggers the fallback below.
                    GameMode lastMode = (lastId == INVALID_GAME_MODE ? null : GameModes.Find(m => m.Id.Equals(lastId)));
                    if (lastMode == null)
                    {
                        //Couldn't find last game mode, use default game mode instead
                        int defaultId = GetDefaultGameMode();
                        // Persists the default id so later sessions start from it; the setter may
                        // clear the cache, which is then refilled a few steps later in this
                        // getter.
                        LastGameModeId = defaultId;
                        lastId = defaultId;
                        // If the default id is also absent from GameModes, lastMode stays null and
                        // null is cached, so the lookup is retried on the next read.
                        lastMode = GameModes.Find(m => m.Id.Equals(lastId));
                    }
                    cachedLastGameMode = lastMode;
                }
                return cachedLastGameMode;
            }
        }

        /// <summary>
        /// Connection settings set through SetConfiguration; Host, Port and Zone read it with empty
        /// or zero fallbacks while it is null.
        /// </summary>
        [HideInInspector]
        private TalsavikConfiguration Configuration;

        /// <summary>
        /// Login data set through SetCredentials; the credential properties below fall back to
        /// empty values while it is null, but SendLogin reads it directly.
        /// </summary>
        [HideInInspector]
        private TalsavikCredentials Credentials;

        /// <summary>
        /// Delegate used to notify an amount of friends invited
        /// </summary>
        /// <param name="amount"></param>
        public delegate void FriendsInvited(int amount);

        /// <summary>
        /// Static field to mark the admin menu as enabled
        /// </summary>
        private static bool enableAdminMenu = false;

        /// <summary>
        /// Static field to mark the smartfox send/received log as enabled
        /// </summary>
        public static bool EnableSFSLog = false;

        /// <summary>
        /// Prefs key for talsavikIdCache; the cache is loaded in OnAwake and written back after
        /// every change.
        /// </summary>
        private const string PLAYSAPCE_ID_CACHE_PREF = "game.players.cache";
        /// <summary>
        /// Flat table keyed "&lt;playerId&gt;.id" and "&lt;playerId&gt;.nick"; it lets
        /// GetTalsavikId and GetNickname answer for players no longer present in the joined room.
        /// </summary>
        private Hashtable talsavikIdCache = new Hashtable();

        /// <summary>
        /// Filled by CacheItemsByEquipmentType as soon as a "store.itemsByEquipmentType" response
        /// arrives, before that command reaches its listeners; each new response for a type
        /// replaces the earlier list.
        /// </summary>
        public readonly Dictionary<string, List<Item>> ItemsByEquipmentType = new Dictionary<string, List<Item>>();

        // current game point Values
        [HideInInspector]
        public int LastGames;
        /// <summary>
        /// Together with LastGames, holds the "u" and "r" values of the last "lobby.pong" response;
        /// both stay 0 until the first pong.
        /// </summary>
        [HideInInspector]
        public int LastPLayers;

        /// <summary>
        /// Set to true when a non-ended game is being left.
        /// Allows the game scene to show a modal with a campaign. Once the campaign information is received the game scene will reset the flag to false.
        /// </summary>
        [HideInInspector]
        public bool PendingShowLeaveGameCampaign;

        /// <summary>
        /// ServerTime is set from each "lobby.timeserver" reply and then advanced by frame time in
        /// UpdateTime; AdjustedServerTime is recomputed from the local clock minus TimeOffset.
        /// </summary>
        public long ServerTime;
        public long AdjustedServerTime;
        /// <summary>
        /// Raw values of the last sync: the server timestamp and the local receive time of that
        /// reply, both in milliseconds.
        /// </summary>
        public long RawServerTime;
        public long RawClientTime;
        /// <summary>
        /// TimeOffset = RawClientTime - RawServerTime in milliseconds: for a server stamp 1,000,000
        /// received at local 1,000,250 it is 250, TimeOffsetSeconds 0.25. It includes the network
        /// delay of the reply.
        /// </summary>
        public long TimeOffset;
        public float TimeOffsetSeconds;

        /// <summary>
        /// Rounds properties for games.
        /// </summary>
        public int MaxRounds;
        /// <summary>
        /// Filled from ProjectSettings in OnAwake and overwritten by the "ro" array of the login
        /// data when that array has at least four entries.
        /// </summary>
        public int MaxPointsRounds;

        /// <summary>
        /// Minimum coins required to enter a coins game
        /// </summary>
        public int MinCoinsGame = 5000;

        /// <summary>
        /// Profile level ranges
        /// </summary>
        public int[] LevelRanges;

        /// <summary>
        /// Amount of coins a brand new player should get
        /// </summary>
        public int InitialCoins;

        /// <summary>
        /// Special flag for free pairs game
        /// </summary>
        public bool FreePairsGame;

        /// <summary>
        /// Special flag for free fast game
        /// </summary>
        public bool FreeFastGame;

        /// <summary>
        /// Special flag for free private game
        /// </summary>
        public bool FreePrivateGame;

        public bool ShowRatePopup = false;

        public bool IsNewPlayer = false;

        public bool dailyBonusShowed = false;

        public bool dailyBonusOpen = false;

        /// <summary>
        /// Seconds between SmartFox lag-monitor pings; also scales the lobby ping period (60 s) and
        /// the silence limit checked in FixedUpdate.
        /// </summary>
        public readonly int PingPongInterval = 5; // seconds

        /// <summary>
        /// Reset on every login; the first update of the local user's variables afterwards sets it
        /// and queues a synthetic "UserVariablesInitialized" command.
        /// </summary>
        private bool sfsUserVariablesInitialized = false;
        public FriendsInvited OnFriendsInvited;

        // Inventory, System stuff
        public Inventory PlayerInventory;

        // -------------------------
        // Sfs attributes
        // -------------------------
        // Instance
        protected SmartFox smartfox;

        // Server-Client communication
        private List<ServerCommand> serverCommands;
        /// <summary>
        /// Paired with serverCommands: the queue of received commands and, per exact event name,
        /// the list of (listener object, handler) pairs that OnUpdate calls for it.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>> serverListeners;

        /// <summary>
        /// Output pref file appears/disappears if the admin menu is pinned or not
        /// </summary>
        public const string ADMIN_MENU_PREF = "adminmenu.wasopen";

        /// <summary>
        /// Output admin menu prefab
        /// </summary>
        private GameObject adminMenu;


        /// <summary>
        /// Specifies if the player wants to see the game's tutorial
        /// </summary>
        public bool showTutorial = false;


        /// <summary>
        /// According to the campaign list order, this value contains the amount of seconds since the campaign has been shown
        /// </summary>
        public long lastCampaignShowSeconds = 0;

        /// <summary>
        /// Table containing current connection status for friends in the Friend List.
        /// The key is the user's TalsaVik ID.
        /// Persists across scene swaps
        /// </summary>
        public Dictionary<long, bool> FriendsConnected;

        /// <summary>
        /// True when login was requested as an automated action to recover from a disconnection
        /// </summary>
        private bool ReconnectPending = false;

        /// <summary>
        /// Created lazily by StartAdminServer and dropped by StopAdminServer; null whenever the
        /// admin server is not listening.
        /// </summary>
        private NetAdminServer adminServer;

        // Properties

        public SceneMutexes Mutexes { get; private set; } //Locking mechanisms to pause SFS events

        /// <summary>
        /// Produced by SpawnShouter during OnAwake; null unless a subclass overrides that method.
        /// </summary>
        public IShouter Shouter { get; private set; }
        /// <summary>
        /// Plain cast of Shouter to the caller's type; asking for a type it doesn't implement
        /// throws InvalidCastException.
        /// </summary>
        public T GetShouter<T>() where T : IShouter { return (T)Shouter; }

        public IAnimationManager AnimManager { get; private set; }
        public T GetAnimManager<T>() where T : IAnimationManager { return (T)AnimManager; }

        public TaldaRio.Settings.ISettingsManager UserSettingsManager { get; private set; }
        public T GetUserSettingsManager<T>() where T : TaldaRio.Settings.ISettingsManager { return (T)UserSettingsManager; }

        // Configuration Properties
        public string Host { get { return (Configuration == null ? string.Empty : Configuration.Host); } }
        public int Port { get { return (Configuration == null ? 0 : Configuration.Port); } }
        public string Zone { get { return (Configuration == null ? string.Empty : Configuration.Zone); } }

        // Credential Properties
        public string TalsavikToken { get { return (Credentials == null ? string.Empty : Credentials.TalsavikToken); } }
        /// <summary>
        /// "0" is the value used for an auth type when no credentials are set.
        /// </summary>
        private string AuthType { get { return (Credentials == null ? "0" : Credentials.AuthType); } }
        private string LoginUsername { get { return (Credentials == null ? string.Empty : Credentials.Username); } }
        private string LoginPassword { get { return (Credentials == null ? string.Empty : Credentials.Password); } }
        /// <summary>
        /// Logged-in user id from the credentials, 0 before SetCredentials; GetPlayerTalsavikId
        /// returns this same value.
        /// </summary>
        public long IdUser { get { return (Credentials == null ? 0L : Credentials.IdUser); } }

        public int IdVideoGame { get { return (Credentials == null ? 0 : Credentials.IdVideoGame); } }

        /// <summary>
        /// Is publicity enabled?
        /// </summary>
        public bool ShowPubli { get { return Credentials != null && Credentials.ShowPubli; } }

        /// <summary>
        /// Should we allow rewards to be shown?
        /// </summary>
        public bool ShowRewards { get { return Credentials == null || Credentials.ShowRewards; } }

        /// <summary>
        /// Should we allow offerwalls to be shown?
        /// </summary>
        public bool ShowOfferwalls { get { return Credentials == null || Credentials.ShowOfferwalls; } }

        // Review mode properties
        public static bool IsReviewMode
        {
            // Review mode holds when the global "game.review_version" is set (>= 0) and this
            // build's GameVersion is at least that value.
            get
            {
                // Indicates the game version to use for Review Mode
                int v = GameController.GetGlobalInt("game.review_version", -1);
                // Example: review version 215003 with GameVersion 215004 gives true; with
                // GameVersion 215002 or the default -1 it gives false. A missing Instance also
                // gives false.
                return Instance != null && v >= 0 && Instance.GameVersion >= v;
            }
        }

        /// <summary>
        /// Fixed at false for this client; subclasses cannot override it since it is static.
        /// </summary>
        public static bool HasGuestButton { get { return false; } }

        /// <summary>
        /// Value for PlayerPrefs admin menu value
        /// </summary>
        public static bool EnableAdminMenu
        {
            // Reflects the backing flag that OpenAdminMenu and CloseAdminMenu maintain.
            get { return enableAdminMenu; }

            // The setter never assigns the flag itself; it only calls Open or Close, and
            // OpenAdminMenu sets the flag only when a menu was actually instantiated for an admin
            // player.
            set
            {
                // Setting the current value does nothing, so repeated true does not re-instantiate
                // the menu.
                if (enableAdminMenu != value)
                {
                    // For a non-admin player OpenAdminMenu does nothing and the flag stays false,
                    // so setting true has no visible effect.
                    if (value)
                        Instance.OpenAdminMenu();
                    else
                        Instance.CloseAdminMenu();
                }
            }
        }

        /// <summary>
        /// Calculates an integer representation for a game version string
        /// </summary>
        /// <param name="versionString">The version string in the format "<MajorVersion>.<MinorVersion>.<PatchNumber>"</param>
        /// <returns>5-digit integer</returns>
        public static int VersionFromString(string versionString)
        {
            // Splits on dots and drops empty parts, so "2..15.3" still yields three parts.
            var v = versionString.Split(new [] { "." }, StringSplitOptions.RemoveEmptyEntries);
            // Example: "2.15.3" gives 2*100000 + 15*1000 + 3 = 215003. Any input without exactly
            // three parts, such as "2.15", gives 1; a non-numeric part makes int.Parse throw.
            return (v.Length == 3 ? int.Parse(v[0]) * 100000 + int.Parse(v[1]) * 1000 + int.Parse(v[2]) : 1);
        }

        // Game Version properties
        public int GameVersion { get { return ProjectSettings.GetGameVersion(); } }

        /// <summary>
        /// Display text of the build version, next to the numeric GameVersion used for comparisons.
        /// </summary>
        public string GameVersionLabel { get { return ProjectSettings.GetGameVersionLabel(); } }

        public bool ChatSubscribed
        {
            // True only while logged in and subscribed to the "chats" room group, which
            // OnConnection requests after every successful connection.
            get { return IsLoggedIn && smartfox.RoomManager.ContainsGroup("chats"); }
        }

        public bool UserVariablesInitialized
        {
            // Lets callers know whether the local user's SmartFox variables have arrived since the
            // last login.
            get { return sfsUserVariablesInitialized; }
        }

        /// <summary>
        /// Created once in OnAwake and kept across logins; OnLogin fills its birthday, gender and
        /// validation status from the login data.
        /// </summary>
        public Player Player { get; private set; }

        /// <summary>
        /// Property that holds the last time the network has been refreshed
        /// </summary>
        public float LastPingPongTime { get; private set; }

        /// <summary>
        /// Cached
        /// </summary>
        public ServerCommand CachedPlayerStatusCommand { get; set; }

        /// <summary>
        /// Property that holds the connection status. Is true unless application is backgrounded.
        /// Use IsConnected to check actual connection state.
        /// </summary>
        public bool IsTheoreticallyConnected { get; private set; }

        /// <summary>
        /// True when the game is reconnecting automatically, false otherwise
        /// </summary>
        public bool IsHrcReconnecting
        {
            // Reflects the SmartFox socket client's own automatic reconnection, distinct from the
            // logout/login cycle tracked by IsReconnecting.
            get { return smartfox != null && smartfox.SocketClient != null && smartfox.SocketClient.IsReconnecting; }
        }
        public bool IsConnected
        {
            get { return smartfox != null && smartfox.IsConnected; }
        }

        public bool IsLoggedIn
        {
            // SmartFox sets MySelf only after a successful login, so this tracks login rather than
            // the socket state.
            get { return smartfox != null && smartfox.MySelf != null; }
        }

        public bool IsInRoom
        {
            get { return smartfox != null && smartfox.LastJoinedRoom != null; }
        }

        /// <summary>
        /// Is the client attempting a re-connection?
        /// </summary>
        public bool IsReconnecting
        {
            // The reconnect mutex is closed by Reconnect after a logout is sent and opened again
            // by OnLogin or reset by OnLogout, so true spans that logout-login round trip.
            get { return !Mutexes.ReconnectMutex.IsOpen; }
        }

        // Features Chat
        public virtual bool FeaturesWelcomePopup() { return true; }

        public virtual bool FeaturesRatePopup() { return true; }

        protected virtual bool FeaturesLobbyChat() { return true; }

        public virtual bool LobbyHasEnvInfo() { return true; }

        public virtual bool FeaturesLocalizedRooms() { return false; }

        public virtual bool FeaturesGameModes() { return false; }

        protected virtual bool FeaturesTutorial() { return false; }

        public virtual bool FeaturesFriends() { return true; }

        public virtual bool FeaturesMiniGameQuiz() { return true; }

        /// <summary>
        /// Defaults to the friends feature, so an override of FeaturesFriends also switches these
        /// toasts unless this is overridden too.
        /// </summary>
        public virtual bool FeaturesFriendsConnectionToasts() { return FeaturesFriends(); }

        public virtual bool FeaturesChallengeButton() { return true; }

        public virtual bool FeaturesGiveCardButton() { return false; }

        public virtual bool IsSquareDevice() { return false; }

        /// <summary>
        /// Looks for a loading popup specific to the last game mode and falls back to
        /// DEFAULT_LOADING_POPUP_NAME.
        /// </summary>
        public virtual string GetLoadingPopupPath()
        {
            if (LastGameMode != null)
            {
                // Built from the PopupLoading type name plus the mode name passed through
                // ToTitleCase, so a mode named "classic" would be looked up as "PopupLoading"
                // followed by its title-cased form.
                string loadingPopupPath = string.Format("{0}{1}", typeof(PopupLoading).Name, LastGameMode.Name.ToTitleCase());
                // Accepts the name when either the game-specific or the common popup lookup of
                // Redirector finds it.
                if (Redirector.PopupGameExists(loadingPopupPath) || Redirector.PopupExists(loadingPopupPath))
                    return loadingPopupPath;
            }
            return DEFAULT_LOADING_POPUP_NAME;
        }

        /// <summary>
        /// Same lookup scheme as GetLoadingPopupPath, applied to the login scene prefab path.
        /// </summary>
        public virtual string GetLoginSceneGamePrefabPath()
        {
            if (LastGameMode != null)
            {
                string loginPrefabPath = string.Format("{0}{1}", DEFAULT_LOGIN_PREFAB_NAME, LastGameMode.Name.ToTitleCase());
                if (Redirector.GameExists(loginPrefabPath) || Redirector.Exists(loginPrefabPath))
                    return loginPrefabPath;
            }
            return DEFAULT_LOGIN_PREFAB_NAME;
        }

        /// <summary>
        /// Used by GetNewRoomParams and RequestInvite as the "lang" value when localized rooms are
        /// enabled.
        /// </summary>
        protected virtual string GetPreferedRoomLocale() { return Locales.Instance.LocaleCode; }

        /// <summary>
        /// Empty here; subclasses that offer giving cards override it.
        /// </summary>
        public virtual void RequestGiveCard(System.Int64[] userIDs)
        {
        }

        /// <summary>
        /// Reads the mode list from the global "gamemodes" array of the game modes properties,
        /// wraps each entry as a GameMode, and returns them sorted by Id.
        /// </summary>
        protected virtual List<GameMode> InitGameModes()
        {
            //Get game modes from server
            List<GameMode> gameModes = SFSObjectWrapper<GameMode>.CreateFromArray(GameController.GetGlobalArray(GAME_MODES_PROP, new ArrayList(), GAME_MODES_PROPERTIES));
            // If the array was empty, add a default game mode
            if (gameModes.Count == 0)
            {
                // An empty server list is replaced by a single mode built from an empty table, so
                // GameModes never ends up empty after initialization.
                gameModes.Add(SFSObjectWrapper<GameMode>.CreateOrNull(new Hashtable()));
            }

            // Ascending by Id, so for ids 3, 1, 2 the list becomes 1, 2, 3.
            gameModes.Sort((a, b) => a.Id.CompareTo(b.Id));
            return gameModes;
        }

        /// <summary>
        /// Returns null when no mode has that id.
        /// </summary>
        public GameMode GetGameMode(int id)
        {
            return GameModes.Find(m => m.Id.Equals(id));
        }

        /// <summary>
        /// Lets callers pass an enum member; Convert.ToInt32 takes its underlying integer value.
        /// </summary>
        public GameMode GetGameMode<EnumType>(EnumType id)
        {
            int parsed = Convert.ToInt32(id);
            return GetGameMode(parsed);
        }

        /// <summary>
        /// Identity by default; subclasses may rewrite mode text.
        /// </summary>
        public virtual string InitGameModeText(string modeText) { return modeText; }

        /// <summary>
        /// Reads the default mode id from the "defaultmode" dictionary of the game modes
        /// properties, picking the entry for the current culture through Locales.GetCultureValue.
        /// </summary>
        public virtual int GetDefaultGameMode(int defaultValue = 0)
        {
            Hashtable cultValues = GameController.GetGlobalDict(GAME_MODES_DEFAULT_INDEX_PROP, null, GAME_MODES_PROPERTIES);
            // If that dictionary is missing, defaultValue is returned unchanged, 0 when called
            // without arguments.
            return (cultValues == null ? defaultValue : Locales.GetCultureValue<int>(cultValues, defaultValue));
        }

        public EnumType GetDefaultGameMode<EnumType>(EnumType defaultValue)
        {
            // Converts the enum default to int, resolves it as above and converts the result back
            // to the same enum type.
            return GetDefaultGameMode(Convert.ToInt32(defaultValue)).ToEnum<EnumType>();
        }

        // MonoBehaviour's Awake
        protected override void OnAwake()
        {
            // Steps run in a fixed order: mutexes first because IsReconnecting reads them, then
            // the id cache, subsystems and project settings, then Player, SmartFox and the command
            // queues.
            base.OnAwake();
            Mutexes = SetupSceneMutexes();
            LoadTalsavikIdCache();
            // Shouter, animation manager and user settings manager are created here, before any
            // scene code can ask for them.
            StartupSubsystems();

            // Project defaults for rounds and minimum coins; OnLogin may overwrite them with
            // server values.
            ProjectSettings projectSettings = ProjectSettings.GetInstance();
            MaxRounds = projectSettings.GameSettings.MaxRounds;
            MaxPointsRounds = projectSettings.GameSettings.MaxPointsRounds;
            MinCoinsGame = projectSettings.GameSettings.MinCoinsGame;

            // Build Player object
            if (Player == null)
            {
                Player = new Player();
                Player.OnBenefitsUpdated += OnPlayerBenefitsUpdated;
            }

            // Instantiate SmartFox handle
            smartfox = CreateSmartFoxInstance();

            // Setup client-server pub/sub system
            serverCommands = new List<ServerCommand>();
            serverListeners = new Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>>();

            //Start ping-pong
            InvokeRepeating("SendLobbyPing", 1, PingPongInterval * 12);
            // Registers for the central update loop, which calls HandleUpdate and so OnUpdate.
            GameController.RegisterUpdateCallbackPriotity(this);
        }

        /// <summary>
        /// Hooks camera freezing to the scene: closing CameraFreezeMutex calls OnFreezeCamera and
        /// opening it calls OnUnfreezeCamera.
        /// </summary>
        protected virtual SceneMutexes SetupSceneMutexes()
        {
            SceneMutexes ret = new SceneMutexes();
            ret.CameraFreezeMutex.OnOpen += OnUnfreezeCamera;
            ret.CameraFreezeMutex.OnClose += OnFreezeCamera;
            return ret;
        }

        /// <summary>
        /// Undoes the subscriptions made in RegisterServerCommands and OnAwake and stops the admin
        /// server.
        /// </summary>
        protected override void OnShutdown()
        {
            base.OnShutdown();
            StopAdminServer();
            if (GameController.Instance != null)
            {
                GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
                GameController.Instance.OnLogoutCompleted -= OnLogoutCompleted;
            }
            if (Player != null)
            {
                Player.OnBenefitsUpdated -= OnPlayerBenefitsUpdated;
            }
            GameController.UnregisterUpdateCallback(this);
        }

        public override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            // Drops every listener registered with this object as key, so calling
            // RegisterServerCommands again does not register the handlers twice.
            UnregisterServerListener(this);
            SubscribeToServerEvent("lobby.pong", OnReceivedLobbyPong);
            SubscribeToServerEvent("lobby.timeserver", OnReceivedTimeServer);
            // Uses the extension helper, so the handler gets the response's "params" object rather
            // than the whole command.
            SubscribeToServerExtension("lobby.benefits", OnReceivedLobbyBenefits);

            // Wires the KillConnection admin command to AdminKillConnection.
            RegisterAdminCommand(AdminCommandType.KillConnection, AdminKillConnection);

            // Disable admin menu when logged out
            GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
            // Each += comes after a -= of the same handler, so repeated registration leaves
            // exactly one subscription.
            GameController.Instance.OnLoginCompleted += OnLoginCompleted;
            GameController.Instance.OnLogoutCompleted -= OnLogoutCompleted;
            GameController.Instance.OnLogoutCompleted += OnLogoutCompleted;
        }

        /// <summary>
        /// Runs after a completed login: removes any admin menu without changing the pinned pref
        /// and lets the daily bonus show again.
        /// </summary>
        protected virtual void OnLoginCompleted()
        {
            CloseAdminMenu(true);
            // Cleared so the daily bonus can be offered again in the new session.
            dailyBonusShowed = false;

            // Flag the detected deep link data as sent to server (if any)
            if (GameController.Instance.Connection.CurrentDeepLink != null)
                GameController.Instance.Connection.CurrentDeepLink.SentToSFS = true;
        }

        /// <summary>
        /// Same reset as on login, plus clearing all inbox messages so nothing from the previous
        /// account remains.
        /// </summary>
        protected virtual void OnLogoutCompleted()
        {
            CloseAdminMenu(true);
            dailyBonusShowed = false;
            VelteVioController.Instance.InboxController.RemoveAllMessages();
        }

        /// <summary>
        /// Stores the user and room counters from the pong and forwards them, with "cg", to the
        /// current scene.
        /// </summary>
        protected virtual void OnReceivedLobbyPong(ServerCommand command)
        {
            BaseEvent evt = command.SmartFoxEvent;
            SFSObject response = (SFSObject)evt.Params["params"];
            LastPLayers = response.GetInt("u");
            LastGames = response.GetInt("r");
            GameController.Instance.CurrentScene.Map<Scene>(cs => cs.OnReceivedLobbyPong(LastGames, LastPLayers, response.GetInt("cg")));
        }

        /// <summary>
        /// Replaces the player's benefits from the "ben" array; a response without it is treated as
        /// an empty array.
        /// </summary>
        protected virtual void OnReceivedLobbyBenefits(ISFSObject obj)
        {
            Player.UpdateBenefits(obj.GetArray("ben", new SFSArray()));
        }

        /// <summary>
        /// Outside game scenes, opens the acceptance dialog for the last gift of the list; in game
        /// scenes or with an empty list nothing happens.
        /// </summary>
        public virtual void OnGiftsReceived(List<Gift> pendingGifts)
        {
            Scene scene = (GameController.Instance == null ? null : GameController.Instance.CurrentScene);
            if (scene != null && !scene.IsGame && pendingGifts.Count > 0)
            {
                pendingGifts[pendingGifts.Count - 1].AcceptWithDialog();
            }
        }

        /// <summary>
        /// Sync step answering RequestTimeServer: takes the server timestamp "t" and the local
        /// receive time of the command to compute the offset used by the time helpers.
        /// </summary>
        protected virtual void OnReceivedTimeServer(ServerCommand command)
        {
            BaseEvent evt = command.SmartFoxEvent;
            SFSObject sfso = (SFSObject)evt.Params["params"];
            ServerTime = sfso.GetLong("t");
            RawServerTime = ServerTime;
            // ReceivedTime is taken when the command was created, not when this handler runs, so
            // the queue delay until dispatch does not enter the offset.
            RawClientTime = command.ReceivedTime;
            TimeOffset = RawClientTime - ServerTime;
            TimeOffsetSeconds = TimeOffset / 1000f;
            // Refreshes AdjustedServerTime at once with the new offset instead of waiting for the
            // next frame.
            UpdateTime();

            // Debug builds only.
            if (Debug.isDebugBuild)
                DumpServerTime();
        }

        /**
         * A method to calculate time goal in miliseconds based on turnTimeInSeconds parameter.
         * 
         * @param turnTimeInSeconds The time span measured in seconds.
         * @return The calculated goal time in miliseconds.
         */
        public long GetGoalTime(float turnTimeInSeconds)
        {
            // Floors the turn time to whole seconds: 12.7 s gives now + 12,000 ms, in local client
            // time.
            long currentMilliSeconds = TimeUtils.CurrentTimeMillis();
            return currentMilliSeconds + Convert.ToInt64(Mathf.Floor(turnTimeInSeconds)) * 1000;
        }

        /// <summary>
        /// Adds the clock offset in milliseconds to a span: a 5,000 ms span with offset 250 gives
        /// 5,250.
        /// </summary>
        public long GetOffsetedTimeSpanInMiliSeconds(long timeSpan)
        {
            return TimeOffset + timeSpan;
        }
        
        /// <summary>
        /// Calculates a new time span in seconds using a reference timeSpan and adding the server client offset for perfect match.
        /// </summary>
        public int GetOffsetedTimeSpanInSeconds(float timeSpan)
        {
            // Adds the offset in seconds and rounds with Convert.ToInt32, which rounds halves to
            // even: offset 1,500 ms plus 10.0 gives 11.5 and so 12, while offset 500 ms plus 10.0
            // gives 10.5 and so 10.
            return Convert.ToInt32(TimeSpan.FromMilliseconds(TimeOffset).TotalSeconds + timeSpan);
        }

        /// <summary>
        /// Same as GetGoalTime plus TimeOffset: 12.7 s with offset 250 gives now + 12,000 + 250.
        /// </summary>
        public long GetOffsetedGoalTime(float turnTimeInSeconds)
        {
            long currentMilliSeconds = TimeUtils.CurrentTimeMillis();
            return currentMilliSeconds + Convert.ToInt64(Mathf.Floor(turnTimeInSeconds)) * 1000 + TimeOffset;
        }

        /// <summary>
        /// Formats client, server, adjusted, raw times and offset as dates into a string builder;
        /// called from OnReceivedTimeServer in debug builds.
        /// </summary>
        public void DumpServerTime()
        {
            // Dump Time
            StringBuilder cacheStr = new StringBuilder();
            cacheStr.Append("TIME");
            long currentMilliSeconds = TimeUtils.CurrentTimeMillis();
            cacheStr.AppendFormat("\n - Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(currentMilliSeconds).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            cacheStr.AppendFormat("\n - Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.ServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            // Adjusted server time here is the local clock minus the offset, the same formula
            // UpdateTime uses.
            cacheStr.AppendFormat("\n - Adjusted Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(currentMilliSeconds - GameClient.Instance.TimeOffset).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            cacheStr.AppendFormat("\n - Raw Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.RawClientTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            cacheStr.AppendFormat("\n - Raw Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.RawServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            cacheStr.AppendFormat("\n - Offset secs: {0}", GameClient.Instance.TimeOffsetSeconds);
        }

        /// <summary>
        /// Static alias of Instance.
        /// </summary>
        public static GameClient Get()
        {
            return Instance;
        }

        /// <summary>
        /// Called every OnUpdate and after each time sync.
        /// </summary>
        private void UpdateTime()
        {
            // RawServerTime starts at 0, so this branch also runs before the first sync; it only
            // stays out for negative values.
            if (RawServerTime >= 0)
            {
                // Advances the last server timestamp by this frame's scaled delta time: a 16 ms
                // frame adds 16.
                ServerTime += (long)(Time.deltaTime * 1000);
                // Recomputed from the local clock, so it does not build up per-frame rounding like
                // ServerTime does.
                AdjustedServerTime = TimeUtils.CurrentTimeMillis() - TimeOffset;
            }
        }

        #region IUpdateHandler Implementation

        /// <summary>
        /// Order value passed to the update loop: int.MaxValue - 999, that is 2,147,482,648.
        /// </summary>
        public virtual int GetUpdateOrder()
        {
            return int.MaxValue - 999;
        }

        public virtual bool CanUpdate()
        {
            // Stops updates, and so command dispatch, while this component is disabled or
            // inactive.
            return isActiveAndEnabled;
        }

        /// <summary>
        /// Entry point from the central update loop; all dispatch runs in OnUpdate.
        /// </summary>
        public void HandleUpdate() { OnUpdate(); }

        public void HandleLateUpdate() { }

        #endregion

        /// <summary>
        /// Dispatches queued server commands to their listeners once per update and then runs
        /// pending admin commands.
        /// </summary>
        protected virtual void OnUpdate()
        {
            // Time keeping runs even when dispatch is skipped below.
            UpdateTime();

            // If not ready process, return
            if ((Traveler.IsTraveling && !Traveler.IsPreparingScene) || serverCommands == null)
                return;

            // Run all pending commands
            var processedCommands = new List<ServerCommand>(serverCommands.Count);
            // The early return just above skips everything while a scene change is under way and
            // not yet in its preparation phase, so commands wait for the new scene's listeners.
            foreach (var command in serverCommands)
            {
                // A command with no registered name is left in the queue, not dropped, and is
                // delivered once a listener for that name appears.
                if (serverListeners.ContainsKey(command.Name))
                {
                    // Fetched at dispatch time, so a list replaced by an unregister call still
                    // serves this pass only for the remainder.
                    var listenerList = serverListeners[command.Name];
                    // Prunes entries whose listener key is null before calling anyone.
                    listenerList.RemoveAll(l => l.Key == null); //Clear disposed listeners

                    // A name whose listeners were all pruned keeps its command queued as well.
                    if (listenerList.Count > 0)
                    {
                        // Unregister builds a new list instead of changing this one, so a listener
                        // that unregisters during its own call does not disturb this loop.
                        foreach (var listener in listenerList)
                        {
                            try
                            {
                                // Every remaining listener of the name gets the same command
                                // instance, in registration order.
                                listener.Value(command);
                            }
                            catch (Exception e)
                            {
                                // A failing listener is logged and the others still receive the
                                // command, which still counts as processed.
                                PSLog.W(CommonLogCategories.Core).Invoke(PSLog.Format("Failed to execute event '{0}'\nError: {1}", command.Name, e));
                            }
                        }
                        // Marked for removal; removal happens after the loop because the queue is
                        // being enumerated.
                        processedCommands.Add(command);

                        //Stop executing events if any command caused the game to start travelling
                        if (Traveler.IsTraveling)
                            break;
                    }
                }
            }

            //Clear processed commands
            foreach (var command in processedCommands)
            {
                // Removes each processed command; commands left after a travel break stay queued
                // for a later update.
                serverCommands.Remove(command);
            }

            // Process Admin Commands
            HandleAdminCommands();
        }

        /// <summary>
        /// Runs on the fixed time step: pumps SmartFox so its handlers enqueue commands, then
        /// checks for a silent connection.
        /// </summary>
        private void FixedUpdate()
        {
            // Before OnAwake sets smartfox there is nothing to pump.
            if (smartfox == null)
                return;

            // Process SFS for this frame
            smartfox.ProcessEvents();

            // The lag check is skipped while a connection is not considered up, such as during a
            // connection retry.
            if (IsTheoreticallyConnected)
            {
                // Check connection by ping
                if (smartfox != null && smartfox.LagMonitor != null && smartfox.LagMonitor.IsRunning)
                {
                    // Limit in seconds is 2 + 2 * PingPongInterval, both scaled by Time.timeScale:
                    // with the interval 5 and time scale 1, more than 12 seconds without a
                    // ping-pong counts as lost.
                    if (Time.time - LastPingPongTime > (2 * Time.timeScale) + (PingPongInterval * 2 * Time.timeScale))
                    {
                        // The global flag "game.enable_lag_disconnect", true by default, can
                        // disable the hint while keeping the check.
                        if (GameController.GetGlobalFlag("game.enable_lag_disconnect", true))
                        {
                            GameController.Instance.Connection.HintConnectionLost();
                        }
                        // Resets the timer so the hint fires at most once per elapsed limit
                        // instead of on every fixed step.
                        LastPingPongTime = Time.time;
                    }
                }
            }
        }

        /// <summary>
        /// On quit, ends the SmartFox session if an instance exists.
        /// </summary>
        protected override void OnAppQuit()
        {
            base.OnAppQuit();

            // Always try to disconnect from SFS before quitting
            if (smartfox != null)
            {
                smartfox.Disconnect();
            }
        }

        /// <summary>
        /// Empty handler: pausing changes nothing here.
        /// </summary>
        void OnApplicationPause(bool pauseStatus) { }

        // -------------------------
        // Server-Client communication
        // -------------------------

        protected void SubscribeToServerEvent(string name, Action<ServerCommand> handler)
        {
            // Registers with this object as listener key, so UnregisterServerListener(this) in
            // RegisterServerCommands removes it.
            RegisterServerListener(this, name, handler);
        }

        /// <summary>
        /// The listener object is only a key for later removal; the handler is what runs.
        /// </summary>
        public void SubscribeToServerEvent(object listener, string name, Action<ServerCommand> handler)
        {
            RegisterServerListener(listener, name, handler);
        }

        protected void SubscribeToServerExtension(string name, Action<ISFSObject> handler)
        {
            // Wraps the handler in a new lambda that passes the "params" object, or null if it
            // isn't an ISFSObject; the three-argument unregister overload can't match the original
            // handler, so the listener overloads remove it.
            RegisterServerListener(this, name, command => handler(command.SmartFoxEvent.Params["params"] as ISFSObject));
        }

        public void SubscribeToServerExtension(object listener, string name, Action<ISFSObject> handler)
        {
            // Same wrapping as above, with a caller-supplied listener key.
            RegisterServerListener(listener, name, command => handler(command.SmartFoxEvent.Params["params"] as ISFSObject));
        }

        /// <summary>
        /// Appends to the list for the exact event name, creating it on first use; the same pair
        /// registered twice is called twice per command.
        /// </summary>
        public void RegisterServerListener(object listener, string eventName, Action<ServerCommand> handler)
        {
            List<KeyValuePair<object, Action<ServerCommand>>> listeners;
            // OnUpdate looks names up exactly, so "Lobby.Pong" and "lobby.pong" are separate
            // entries.
            if (serverListeners.TryGetValue(eventName, out listeners))
            {
                listeners.Add(new KeyValuePair<object, Action<ServerCommand>>(listener, handler));
            }
            else
            {
                serverListeners[eventName] = new List<KeyValuePair<object, Action<ServerCommand>>> { new KeyValuePair<object, Action<ServerCommand>>(listener, handler) };
            }
        }

        /// <summary>
        /// Removes this listener from every event; lists are rebuilt rather than edited, so a
        /// dispatch loop over the old list is unaffected.
        /// </summary>
        public void UnregisterServerListener(object listener)
        {
            if (serverListeners != null)
            {
                // Keys are copied to an array because entries are reassigned while iterating.
                foreach(var key in serverListeners.Keys.ToArray())
                {
                    var listenerList = serverListeners[key];
                    // Only rebuilds lists that actually contain the listener.
                    if (listenerList.Any(l => l.Key == listener))
                        serverListeners[key] = listenerList.Where(l => l.Key != listener).ToList();
                }
            }
        }

        /// <summary>
        /// Matches the event name ignoring case, unlike the exact lookup used for dispatch; throws
        /// if called before OnAwake created the dictionary.
        /// </summary>
        public void UnregisterServerListener(object listener, string eventName)
        {
            foreach (var key in serverListeners.Keys.ToArray())
            {
                if (key.Equals(eventName, StringComparison.OrdinalIgnoreCase))
                    serverListeners[key] = serverListeners[key].Where(l => l.Key != listener).ToList();
            }
        }

        /// <summary>
        /// Removes only entries where both the listener key and the handler delegate match.
        /// </summary>
        public void UnregisterServerListener(object listener, string eventName, Action<ServerCommand> handler)
        {
            foreach (var key in serverListeners.Keys.ToArray())
            {
                // Same case-insensitive name match as the overload above.
                if (key.Equals(eventName, StringComparison.OrdinalIgnoreCase))
                    serverListeners[key] = serverListeners[key].Where(l => l.Key != listener || l.Value != handler).ToList();
            }
        }

        /// <summary>
        /// SmartFox user id of the local player, 0 when there is no SmartFox instance.
        /// </summary>
        public int GetPlayerSmartFoxId()
        {
            return smartfox == null ? 0 : smartfox.MySelf.Id;
        }

        /// <summary>
        /// Returns the id from the credentials, not from SmartFox user data.
        /// </summary>
        public long GetPlayerTalsavikId()
        {
            return IdUser;
        }

        private string cachedPlayerName = string.Empty;

        /// <summary>
        /// Forces GetPlayerName to read the SmartFox name again on its next call.
        /// </summary>
        public void ClearPlayerCache()
        {
            cachedPlayerName = string.Empty;
        }

        /// <summary>
        /// Caches the SmartFox user name on first use while logged in.
        /// </summary>
        public string GetPlayerName()
        {
            if (cachedPlayerName == string.Empty && smartfox != null && smartfox.MySelf != null)
                cachedPlayerName = smartfox.MySelf.Name;
            // Before any name is known, returns the localized "Generic.Player" text without
            // caching it.
            return (cachedPlayerName == string.Empty ? Locales.Instance.Get("Generic.Player") : cachedPlayerName);
        }

        /// <summary>
        /// Admin status comes from the SmartFox user object, so it is false while logged out.
        /// </summary>
        public bool IsPlayerAdmin()
        {
            return smartfox != null && smartfox.MySelf != null && smartfox.MySelf.IsAdmin();
        }

        /// <summary>
        /// Looks the SmartFox id up in the last joined room only.
        /// </summary>
        public bool IsPlayerInRoom(int playerId)
        {
            Room room = smartfox.LastJoinedRoom;
            User user = room.GetUserById(playerId);
            return user != null;
        }

        /// <summary>
        /// Resolves a room player's id from its user variables and falls back to the persisted
        /// cache when the player is absent or the value is not positive.
        /// </summary>
        public long GetTalsavikId(int playerId)
        {
            Room room = smartfox.LastJoinedRoom;
            // A user of another type, or absent from the room, becomes null, which
            // GetTalsavikId(SFSUser) maps to 0 and so to the cache.
            SFSUser user = room.GetUserById(playerId) as SFSUser;
            long id = GetTalsavikId(user);
            return (id <= 0 ? GetCachedTalsavikId(playerId) : id);
        }

        public SFSUser GetUserById(int playerId)
        {
            Room room = smartfox.LastJoinedRoom;
            User user = (room == null ? null : room.GetUserById(playerId));
            return (user == null ? null : user as SFSUser);
        }

        /// <summary>
        /// Reads the long at index 3 of the user variable "uc" array; a null user gives 0.
        /// </summary>
        public long GetTalsavikId(SFSUser user)
        {
            if (user == null)
                return 0;
            UserVariable userCoins = user.GetVariable("uc");
            ISFSArray coinsArray = userCoins.GetSFSArrayValue();
            return coinsArray.GetLong(3);
        }

        /// <summary>
        /// Loads the cache from Prefs, with an empty table when nothing is stored or null comes
        /// back.
        /// </summary>
        public void LoadTalsavikIdCache()
        {
            talsavikIdCache = Prefs.Get(PLAYSAPCE_ID_CACHE_PREF, new Hashtable(), true) ?? new Hashtable();
        }

        /// <summary>
        /// Persists the whole table on each call.
        /// </summary>
        public void SaveTalsavikIdCache()
        {
            Prefs.Set(PLAYSAPCE_ID_CACHE_PREF, talsavikIdCache);
        }

        /// <summary>
        /// Clears both memory and the stored copy.
        /// </summary>
        public void ClearTalsavikIdCache()
        {
            talsavikIdCache = new Hashtable();
            SaveTalsavikIdCache();
        }

        /// <summary>
        /// Stores the id as a string under "&lt;playerId&gt;.id" and the nickname under
        /// "&lt;playerId&gt;.nick", then saves: player 17 writes keys "17.id" and "17.nick".
        /// </summary>
        public void SetCachedTalsavikId(int playerId, long talsavikId, string nickName)
        {
            talsavikIdCache[string.Format("{0}.id", playerId)] = talsavikId.ToString();
            talsavikIdCache[string.Format("{0}.nick", playerId)] = nickName;
            SaveTalsavikIdCache();
        }

        /// <summary>
        /// Returns 0 for players never cached.
        /// </summary>
        public long GetCachedTalsavikId(int playerId)
        {
            return talsavikIdCache.Get(string.Format("{0}.id", playerId), 0L);
        }

        /// <summary>
        /// Unknown players get the localized "Generic.Player" text.
        /// </summary>
        public string GetCachedTalsavikNick(int playerId)
        {
            return talsavikIdCache.Get(string.Format("{0}.nick", playerId), Locales.Instance.Get("Generic.Player"));
        }

        /// <summary>
        /// Prefers the live room user name; otherwise uses the cached nickname or the generic
        /// fallback.
        /// </summary>
        public string GetNickname(int playerId)
        {
            Room room = smartfox.LastJoinedRoom;
            SFSUser user = (room == null ? null : room.GetUserById(playerId) as SFSUser);

            return (user == null ? GetCachedTalsavikNick(playerId) : user.Name);
        }

        public RoomVariable GetRoomVariableByName(string name)
        {
            Room room = smartfox.LastJoinedRoom;
            return room.GetVariable(name);
        }

        /// <summary>
        /// Returns the string value of the room variable "$GS", or null when there is no room or no
        /// such variable.
        /// </summary>
        public string GetRoomGameStarted()
        {
            Room room = smartfox.LastJoinedRoom;
            RoomVariable gameStartedVar = (room == null ? null : room.GetVariable("$GS"));
            return (gameStartedVar == null ? null : gameStartedVar.GetStringValue());
        }

        /// <summary>
        /// 0 when no room is joined.
        /// </summary>
        public int GetMaxPlayersInRoom()
        {
            Room room = smartfox.LastJoinedRoom;
            return (room == null ? 0 : room.MaxUsers);
        }

        /// <summary>
        /// This and the room getters below read fields of the room's "r" variable object, each with
        /// its own default when the key is missing.
        /// </summary>
        public bool GetRoomPairs()
        {
            return GetRoomVariables("r").GetBool("pairs", false);
        }

        public bool GetRoomPrivate()
        {
            return GetRoomVariables("r").GetBool("private", false);
        }

        public bool GetRoomFast()
        {
            return GetRoomVariables("r").GetBool("fast", false);
        }

        public int GetRoomRounds()
        {
            return GetRoomVariables("r").GetInt("ro", 0);
        }

        /// <summary>
        /// A game counts as played in rounds when "ro" exceeds 1 or a nonzero "mp" is set: ro 1
        /// with mp 0 is false, ro 3 or mp 50 is true.
        /// </summary>
        public bool IsRoundsGame()
        {
            return (GetRoomRounds() > 1 || GetRoomMaxPoints() != 0);
        }

        /// <summary>
        /// Returns true when no room is joined, not only when the room is a game room.
        /// </summary>
        public bool IsGameRoom()
        {
            Room room = GetLastJoinedRoom();
            return (room == null ? true : room.IsGame);
        }

        public int GetRoomMaxPoints()
        {
            return GetRoomVariables("r").GetInt("mp", 0);
        }

        public long GetRoomBagCoins()
        {
            return GetRoomVariables("r").GetLong("bal", 0);
        }

        public long GetRoomBetCoins()
        {
            return GetRoomVariables("r").GetLong("bel", 0);
        }

        /// <summary>
        /// -1 when the room object has no "o" entry.
        /// </summary>
        public int GetRoomOwner()
        {
            return GetRoomVariables("r").GetInt("o", -1);
        }

        public string GetRoomLocale()
        {
            return GetRoomVariables("r").GetString("lang", string.Empty);
        }

        public string GetRoomName()
        {
            return GetRoomVariables("r").GetString("roomName", string.Empty);
        }

        /// <summary>
        /// Compares the local SmartFox user id with the "o" owner id of the room.
        /// </summary>
        public bool IsPlayerRoomOwner()
        {
            return GetPlayerSmartFoxId() == GetRoomOwner();
        }

        public Room GetLastJoinedRoom()
        {
            return smartfox.LastJoinedRoom;
        }

        /// <summary>
        /// Returns the named room variable as an SFSObject, or null when there is no room or no
        /// variable; "r" by default.
        /// </summary>
        public ISFSObject GetRoomVariables(string name = "r")
        {
            Room room = GetLastJoinedRoom();
            RoomVariable r = (room == null ? null : room.GetVariable(name));
            return (r == null ? null : r.GetSFSObjectValue());
        }

        public virtual RoomVariable GetRoomRoundResults()
        {
            return GetLastJoinedRoom().GetVariable("roundResults");
        }

        /// <summary>
        /// Like GetRoomVariables but also returns null when the joined room is not a game room.
        /// </summary>
        public ISFSObject GetGameRoomVariables(string name = "r")
        {
            Room room = GetLastJoinedRoom();
            RoomVariable r = (room == null || !room.IsGame ? null : room.GetVariable(name));
            return (r == null ? null : r.GetSFSObjectValue());
        }

        public ISFSArray GetGameRoomVariablesArray(string name = "r")
        {
            Room room = GetLastJoinedRoom();
            RoomVariable r = (room == null || !room.IsGame ? null : room.GetVariable(name));
            return (r == null ? null : r.GetSFSArrayValue());
        }

        /// <summary>
        /// Reads only outside game rooms; the "s" array by default, which GetAvailableHosts parses
        /// as a host list.
        /// </summary>
        public ISFSArray GetLobbyRoomVariables(string name = "s")
        {
            Room room = GetLastJoinedRoom();
            RoomVariable r = (room == null || room.IsGame ? null : room.GetVariable(name));
            return (r == null ? null : r.GetSFSArrayValue());
        }

        /// <summary>
        /// Sends "lobby.listUsers" with no parameters.
        /// </summary>
        public void RequestLobbyUsers()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.listUsers", sfso));
        }

        /// <summary>
        /// Find the first host with the indicated id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public HostItem FindHostWithId(short id)
        {
            // Returns the first host whose match id equals the given id, or null when none does.
            List<HostItem> hosts = GetAvailableHosts(id);
            if (hosts.Count > 0)
                return hosts[0];
            else
                return null;
        }

        /// <summary>
        /// Builds HostItem entries from the lobby's "s" array; each entry is itself an array read
        /// by index.
        /// </summary>
        public List<HostItem> GetAvailableHosts(short matchingId = -1)
        {
            List<HostItem> hosts = new List<HostItem>();

            // Outside the lobby this is null and the list stays empty.
            var srvConfigArr = GetLobbyRoomVariables();
            if (srvConfigArr != null && srvConfigArr.Count > 0)
            {
                // Localized template for host names; the entry's position plus one is formatted
                // into it.
                string formatRoomName = Locales.Instance.GetRaw("Generic.Room"); // <{0}> debe incluir el indice de la sala incremental
                for (int i = 0; i < srvConfigArr.Count; i++)
                {
                    // Non-array entries are skipped.
                    var host = srvConfigArr.GetArray(i, null);
                    if (host != null)
                    {
                        // Entries without a short at index 3 get -1 and are skipped.
                        short match = host.GetShort(3, -1);
                        // With the default -1 every valid entry is kept; otherwise only matching
                        // ids. Names use the array position, so skipped entries leave gaps in the
                        // numbering.
                        if (match != -1 && (matchingId == -1 || match == matchingId))
                            hosts.Add(new HostItem(string.Format(formatRoomName, i + 1), host.GetString(1, "0.0.0.0"), host.GetInt(2), match));
                    }
                }
            }

            return hosts;
        }

        /// <summary>
        /// Rotates to the host after the current one; needs at least two hosts, else null.
        /// </summary>
        public HostItem GetNextAvailableHost()
        {
            List<HostItem> hosts = GetAvailableHosts();
            if (hosts != null && hosts.Count > 1)
            {
                // -1 when no host is marked current.
                var ci = hosts.FindIndex(h => h.IsCurrentHost());
                // Wraps around: with three hosts and the current one at index 2 this gives index
                // 0; a missing current host (-1) also gives index 0.
                return hosts[(ci + 1) % hosts.Count];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Called every 60 seconds by InvokeRepeating; each ping also requests a fresh server time,
        /// so the clock offset is resynchronized at the same rate.
        /// </summary>
        public void SendLobbyPing()
        {
            if (smartfox != null && smartfox.IsConnected)
            {
                SFSObject sfso = (SFSObject)SFSObject.NewInstance();
                SendExtensionRequest(CreateExtensionRequest("lobby.ping", sfso));
                RequestServerTimeUpdate();
            }
        }

        /// <summary>
        /// Only sends while SmartFox reports a connection.
        /// </summary>
        public void RequestServerTimeUpdate()
        {
            if (smartfox != null && smartfox.IsConnected)
            {
                RequestTimeServer();
            }
        }

        // -------------------------
        // Client-Server connection
        // -------------------------

        public static bool IsSFSLogEnabled()
        {
            // Enabled when the PSLog configuration allows plain logs for the SmartFox event
            // category.
            return PSLog.CanLog(PSLog.ELogType.Log, PSLog.ToLogHash(CommonLogCategories.SmartFoxEventLog));
        }

        /// <summary>
        /// Turns a SmartFox parameter into readable text: SFS objects and arrays by their dump,
        /// ArrayLists through Utils, anything else by ToString, and null as "INVALID DATA".
        /// </summary>
        public static string SFSParamToString(object param)
        {
            ISFSObject objParams = param as ISFSObject;
            if (objParams != null)
                return objParams.GetDump();
            else
            {
                ISFSArray arrParams = param as ISFSArray;
                if (arrParams != null)
                    return arrParams.GetDump();
                else
                {
                    ArrayList arrayList = param as ArrayList;
                    if (arrayList != null)
                        return Utils.ArrayListToString(arrayList);
                    else
                        return (param == null ? "INVALID DATA" : param.ToString());
                }
            }
        }

        /// <summary>
        /// Logs every parameter of an incoming event when SFS logging is on; extension responses
        /// are labelled by their "cmd" instead of the event type.
        /// </summary>
        public static void LogSFSEvent(BaseEvent evt)
        {
            if (IsSFSLogEnabled() && evt != null && evt.Params != null)
            {
                var dbg = "Select log line to see detailed information";
                foreach (object key in evt.Params.Keys)
                {
                    string sKey = key.ToString();
                    dbg += string.Format("\n {0}: {1}", sKey, SFSParamToString(evt.Params[sKey]));
                }

                PSLog.L(CommonLogCategories.SmartFoxEventLog).Invoke(PSLog.Format("[<-] [{0}]\n{1}", (evt.Type.Equals("extensionResponse") && evt.Params.Contains("cmd") ? evt.Params["cmd"] : evt.Type), dbg));
            }
        }

        /// <summary>
        /// Logs an outgoing extension request with room, UDP flag and parameters, leaving out
        /// whichever is null.
        /// </summary>
        public static void LogExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool? useUDP)
        {
            if (IsSFSLogEnabled() && !string.IsNullOrEmpty(extCmd))
            {
                var dbg = "Select log line to see detailed information";

                if (room != null)
                    dbg += string.Format("\n Room: {0}", SFSParamToString(room));
                if (useUDP != null)
                    dbg += string.Format("\n UseUDP: {0}", useUDP);
                if (parameters != null)
                    dbg += string.Format("\n Params: {0}", SFSParamToString(parameters));

                PSLog.L(CommonLogCategories.SmartFoxEventLog).Invoke(PSLog.Format("[->] [{0}]\n{1}", extCmd, dbg));
            }
        }

        /// <summary>
        /// Each CreateExtensionRequest overload logs the request before building it, so every
        /// request created this way appears in the SFS log when enabled.
        /// </summary>
        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters)
        {
            LogExtensionRequest(extCmd, parameters, null, null);
            return new ExtensionRequest(extCmd, parameters);
        }

        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
            LogExtensionRequest(extCmd, parameters, room, null);
            return new ExtensionRequest(extCmd, parameters, room);
        }

        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool useUDP)
        {
            LogExtensionRequest(extCmd, parameters, room, useUDP);
            return new ExtensionRequest(extCmd, parameters, room, useUDP);
        }

        /// <summary>
        /// The SmartFox getters below return "---" or 0 when there is no instance.
        /// </summary>
        public string GetSmartfoxVersion()
        {
            return (smartfox != null ? smartfox.Version : "---");
        }

        public string GetSmartfoxIP()
        {
            return (smartfox != null ? smartfox.CurrentIp : "---");
        }

        public int GetSmartfoxPort()
        {
            return (smartfox != null ? smartfox.CurrentPort : 0);
        }

        public string GetSmartfoxZone()
        {
            return (smartfox != null ? smartfox.CurrentZone : "---");
        }

        public string GetSmartfoxConnectionMode()
        {
            return (smartfox != null ? smartfox.ConnectionMode : "---");
        }

        public bool IsSmartfoxDebug()
        {
            return (smartfox != null && smartfox.Debug);
        }

        /// <summary>
        /// Flips SmartFox debug mode; ignored without an instance.
        /// </summary>
        public void ToggleSmartfoxDebug()
        {
            if (smartfox != null)
                smartfox.Debug = !smartfox.Debug;
        }

        /// <summary>
        /// Common send path: only sends when both HTTPClient and SmartFox report a connection, and
        /// returns whether the request went out.
        /// </summary>
        protected bool SendExtensionRequest(IRequest request)
        {
            // Both links must be up; a live socket with the HTTP client down still counts as not
            // connected.
            if (HTTPClient.Instance.IsConnected && IsConnected)
            {
                // Send request
                smartfox.Send(request);

                return true;
            }
            else
            {
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Not sending request because the SmartFox is not connected: {0}", request));
                // A refused send also tells the connection logic that the link may be down.
                GameController.Instance.Connection.HintConnectionLost();
            }

            return false;
        }

        /// <summary>
        /// Every instance gets the full handler set; OnConnection on failure and OnConnectionLost
        /// replace the current instance through this method.
        /// </summary>
        private SmartFox CreateSmartFoxInstance()
        {
            SmartFox sfs = new SmartFox();
            AddEventListeners(sfs);
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("instance created v{0}", sfs.Version));

            return sfs;
        }

        /// <summary>
        /// Routes each SmartFox event type to one handler below; these run during
        /// smartfox.ProcessEvents in FixedUpdate.
        /// </summary>
        private void AddEventListeners(SmartFox sfs)
        {
            sfs.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            sfs.AddEventListener(SFSEvent.LOGOUT, OnLogout);
            sfs.AddEventListener(SFSEvent.PING_PONG, OnPingPong);
            sfs.AddEventListener(SFSEvent.SOCKET_ERROR, OnSocketError);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
            sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE, OnSubscribeRoomGroup);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, OnUnsubscribeRoomGroup);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, OnSubscribeRoomGroupError);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, OnUnsubscribeRoomGroupError);
            // The log level is chosen once per instance, so changing SFS logging later only
            // affects instances created afterwards.
            sfs.AddLogListener(IsSFSLogEnabled() ? LogLevel.DEBUG : LogLevel.WARN, OnLogMessage);
        }

        /// <summary>
        /// Detaches every handler, so events from a replaced instance no longer reach this client.
        /// </summary>
        private void RemoveEventListeners(SmartFox sfs)
        {
            sfs.RemoveAllEventListeners();
        }

        /// <summary>
        /// Injects a command into the same queue used for SmartFox events, so listeners receive it
        /// in the next dispatch.
        /// </summary>
        public void AddServerCommand(ServerCommand command)
        {
            serverCommands.Add(command);
        }

        /// <summary>
        /// Queues the CONNECTION command for listeners in both cases, then handles success or
        /// failure.
        /// </summary>
        private void OnConnection(BaseEvent evt)
        {
            LogSFSEvent(evt);
            // The "success" parameter is cast directly and must be present.
            bool success = (bool)evt.Params["success"];
            ServerCommand command = new ServerCommand(SFSEvent.CONNECTION, evt);
            serverCommands.Add(command);

            // On success the connection is considered up, the silence timer restarts and the chat
            // group subscription is requested.
            if (success)
            {
                PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Connection OK"));
                IsTheoreticallyConnected = true;
                // Restarting the timer keeps FixedUpdate from treating the time spent connecting
                // as silence.
                LastPingPongTime = Time.time;
                GameController.Instance.OnConnection();
                RequestSubscribeChat();
            }
            else
            {
                // On failure all event parameters are logged as key = value lines.
                StringBuilder cacheStr = new StringBuilder();
                foreach (DictionaryEntry entry in evt.Params)
                    cacheStr.AppendLineFormat("{0} = {1}", entry.Key, entry.Value);
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Connection FAIL:\n{0}", cacheStr.ToString()));
                IsTheoreticallyConnected = false;
                // A fresh instance replaces the failed one so the next Connect starts clean; the
                // old instance keeps its handlers attached.
                smartfox = CreateSmartFoxInstance();
            }
        }

        /// <summary>
        /// Admin messages are only queued for listeners.
        /// </summary>
        private void OnAdminMessage(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ADMIN_MESSAGE, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// During an automatic retry the connection is treated as down, which pauses the lag check
        /// in FixedUpdate.
        /// </summary>
        private void OnConnectionRetry(BaseEvent evt)
        {
            LogSFSEvent(evt);
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Connection RETRY"));
            IsTheoreticallyConnected = false;

            ServerCommand command = new ServerCommand(SFSEvent.CONNECTION_RETRY, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// A resumed connection counts as up again, and the silence timer restarts at this moment.
        /// </summary>
        private void OnConnectionResume(BaseEvent evt)
        {
            LogSFSEvent(evt);
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Connection RESUME"));
            IsTheoreticallyConnected = true;
            LastPingPongTime = Time.time;

            ServerCommand command = new ServerCommand(SFSEvent.CONNECTION_RESUME, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// Detaches and replaces the lost instance before notifying GameController, so code
        /// reacting there already sees a fresh, unconnected instance.
        /// </summary>
        private void OnConnectionLost(BaseEvent evt)
        {
            LogSFSEvent(evt);
            RemoveEventListeners(smartfox);
            IsTheoreticallyConnected = false;
            smartfox = CreateSmartFoxInstance();
            // The queued CONNECTION_LOST command still carries the original event with its
            // "reason".
            GameController.Instance.OnConnectionLost();

            string reason = evt.Params["reason"] as string;
            ServerCommand command = new ServerCommand(SFSEvent.CONNECTION_LOST, evt);
            serverCommands.Add(command);

            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Connection LOST: {0}", reason));
        }

        /// <summary>
        /// Handles a successful login: finishes a pending reconnect, reads the optional login data
        /// into fields and Player, starts the lag monitor and queues LOGIN.
        /// </summary>
        protected virtual void OnLogin(BaseEvent evt)
        {
            LogSFSEvent(evt);
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Login OK"));

            // A login that is part of Reconnect opens the reconnect mutex again, ending
            // IsReconnecting.
            if (IsReconnecting)
            {
                PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Reconnect login finished!"));
                Mutexes.ReconnectMutex.Release();
            }
            // Makes the next update of the local user's variables count as the first of this
            // session.
            sfsUserVariablesInitialized = false;

            //Data should contain extra login info, like min coins to join, level ranges or new player initial coins
            if (evt.Params.Contains("data"))
            {
                // "data" that is not an SFSObject is ignored.
                var sfsData = evt.Params["data"] as SFSObject;
                if (sfsData != null)
                {
                    // A key without a usable array becomes an empty array and changes nothing.
                    if (sfsData.ContainsKey("ro"))
                    {
                        int[] rounds = sfsData.GetIntArray("ro", null) ?? new int[0];
                        // Needs four or more entries; only index 1 and index 3 are used, for
                        // example { 1, 5, 1, 30 } sets MaxRounds 5 and MaxPointsRounds 30.
                        if (rounds.Length >= 4)
                        {
                            MaxRounds = rounds[1];
                            MaxPointsRounds = rounds[3];
                        }
                    }
                    // "b" is a millisecond count turned into DateTime ticks; without it Birthday
                    // resets to the default DateTime.
                    if (sfsData.ContainsKey("b"))
                    {
                        // Milliseconds times 10,000 ticks each, plus the fixed offset: 1,000 ms
                        // adds 10,000,000 ticks to that offset.
                        long ticks = sfsData.GetLong("b") * TimeSpan.TicksPerMillisecond + 621355968000000000L;
                        Player.Birthday = new DateTime(ticks);
                    }
                    else
                        Player.Birthday = new DateTime();
                    // The byte "g" is cast straight to GenderType; without it the gender becomes
                    // Undefined.
                    if (sfsData.ContainsKey("g"))
                        Player.Gender = (Player.GenderType)sfsData.GetByte("g");
                    else
                        Player.Gender = Player.GenderType.Undefined;
                    // The minimum coins and level ranges keep their previous values when the keys
                    // are absent.
                    if (sfsData.ContainsKey("mc"))
                        MinCoinsGame = sfsData.GetInt("mc");
                    if (sfsData.ContainsKey("rls"))
                        LevelRanges = sfsData.GetIntArray("rls");

                    //Set account validation status
                    if (sfsData.ContainsKey("valid"))
                        Player.AccountValidated = sfsData.GetBool("valid");

                    //New player means coins added
                    IsNewPlayer = sfsData.ContainsKey("new");
                    // The mere presence of "new" marks a new player; its int value is the initial
                    // coin amount.
                    if (IsNewPlayer)
                    {
                        // The tutorial is shown to new players only when this client supports it.
                        showTutorial = FeaturesTutorial();
                        InitialCoins = sfsData.GetInt("new");
                    }

                    // Each free-game flag keeps its previous value when its key is absent.
                    if (sfsData.ContainsKey("freePairsGame"))
                        FreePairsGame = sfsData.GetBool("freePairsGame");
                    if (sfsData.ContainsKey("freeFastGame"))
                        FreeFastGame = sfsData.GetBool("freeFastGame");
                    if (sfsData.ContainsKey("freePrivateGame"))
                        FreePrivateGame = sfsData.GetBool("freePrivateGame");
                }
            }

            // Lag monitor pings every PingPongInterval seconds; their PING_PONG events refresh
            // LastPingPongTime for the silence check.
            smartfox.EnableLagMonitor(true, PingPongInterval, 10);
            // LOGIN is queued after all fields above are updated, so listeners see the new values.
            ServerCommand command = new ServerCommand(SFSEvent.LOGIN, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// Logs the code and message, then queues the event.
        /// </summary>
        private void OnLoginError(BaseEvent evt)
        {
            LogSFSEvent(evt);
            var err = (string)evt.Params["errorMessage"];
            // The error code is unboxed as short and must be present in that form.
            var errNum = (short)evt.Params["errorCode"];
            PSLog.E(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Login ERROR {0}: {1} ", errNum, err));

            ServerCommand command = new ServerCommand(SFSEvent.LOGIN_ERROR, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// During Reconnect a logout immediately sends a new login; only when there is no reconnect
        /// or the login could not be sent is the logout treated as final.
        /// </summary>
        private void OnLogout(BaseEvent evt)
        {
            LogSFSEvent(evt);
            // SendLogin runs only while reconnecting; the LOGOUT command is not queued when it
            // succeeds, so listeners don't react to the temporary logout.
            if (IsReconnecting && SendLogin())
            {
                PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Reconnect login request sent!"));
            }
            else
            {
                // Reopens the reconnect mutex so IsReconnecting is false after a final logout.
                Mutexes.ReconnectMutex.Reset();

                ServerCommand command = new ServerCommand(SFSEvent.LOGOUT, evt);
                serverCommands.Add(command);

                //Clear player user variables
                Player.UserVariables.EmptyUser(0);
            }
        }

        /// <summary>
        /// Turns an extension response into a command named after its "cmd"; some responses also
        /// update local state right away.
        /// </summary>
        private void OnExtensionResponse(BaseEvent evt)
        {
            LogSFSEvent(evt);
            var cmd = (string)evt.Params["cmd"];
            // Responses without a command name are dropped.
            if (cmd != null)
            {
                var parameters = evt.Params["params"] as SFSObject;
                // Any response with "error" true is renamed "error", so listeners of the original
                // name don't get it and "error" listeners receive it instead.
                if (parameters.GetBool("error", false))
                    cmd = "error";
                var command = new ServerCommand(cmd, evt);

                // Own variables are applied to Player at once, before dispatch; responses for
                // other users only go to listeners.
                if (command.Name.Equals("lobby.userVariables"))
                {
                    var talsavikID = parameters.GetLong("id");

                    if (GetPlayerTalsavikId() == talsavikID)
                        Player.UpdateUserVariables(command);
                }

                // Cached before queueing, so HasItemsByEquipmentType is already true when
                // listeners run.
                if(command.Name == "store.itemsByEquipmentType")
                {
                    CacheItemsByEquipmentType(command);
                }

                // Every named response is queued, including those handled above.
                serverCommands.Add(command);
            }
        }

        /// <summary>
        /// Each lag-monitor reply refreshes the timer that FixedUpdate compares against.
        /// </summary>
        private void OnPingPong(BaseEvent evt)
        {
            LogSFSEvent(evt);
            LastPingPongTime = Time.time;
            ServerCommand command = new ServerCommand(SFSEvent.PING_PONG, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// Logs the socket error message and queues the event.
        /// </summary>
        private void OnSocketError(BaseEvent evt)
        {
            LogSFSEvent(evt);
            var err = (string)evt.Params["errorMessage"];
            PSLog.E(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Socket error: {0}", err));
            
            ServerCommand command = new ServerCommand(SFSEvent.SOCKET_ERROR, evt);
            serverCommands.Add(command);
            
        }

        /// <summary>
        /// Receives SmartFox's own log output at the level chosen in AddEventListeners and writes
        /// it to the SmartFox log category; nothing is queued.
        /// </summary>
        private void OnLogMessage(BaseEvent evt)
        {
            LogSFSEvent(evt);
            string message = (string)evt.Params["message"];
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("[SFS DEBUG] {0}", message));
        }

        /// <summary>
        /// Room join events and the room and user events that follow are only queued for listeners.
        /// </summary>
        private void OnRoomJoin(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_JOIN, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// Logs the error code and message before queueing.
        /// </summary>
        private void OnRoomJoinError(BaseEvent evt)
        {
            LogSFSEvent(evt);
            var err = (string)evt.Params["errorMessage"];
            var errNum = (short)evt.Params["errorCode"];

            PSLog.E(CommonLogCategories.SmartFox).Invoke(PSLog.Format("On room join error {0}: {1}", errNum, err));

            ServerCommand command = new ServerCommand(SFSEvent.ROOM_JOIN_ERROR, evt);
            serverCommands.Add(command);
        }

        private void OnUserEnterRoom(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.USER_ENTER_ROOM, evt);
            serverCommands.Add(command);
        }

        private void OnUserExitRoom(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.USER_EXIT_ROOM, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// Queues the update for listeners, then handles updates of the local user.
        /// </summary>
        private void OnUserVariablesUpdate(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.USER_VARIABLES_UPDATE, evt);
            serverCommands.Add(command);

            SFSUser user = (evt.Params.Contains("user") ? evt.Params["user"] as SFSUser : null);
            // Only the local user's changes affect Player and the initialization flag.
            if (user != null && user.IsItMe)
            {
                // First own update after a login: the synthetic command follows the real one in
                // the queue, so it is dispatched after it within the same pass.
                if (!sfsUserVariablesInitialized)
                {
                    sfsUserVariablesInitialized = true;
                    // Built with a null event; listeners of "UserVariablesInitialized" must not
                    // read SmartFoxEvent.
                    serverCommands.Add(new ServerCommand("UserVariablesInitialized", null));
                }
                // Updates only the variables named in "changedVars".
                if (Player != null && evt.Params.Contains("changedVars"))
                    Player.UpdateUserVariables(user, ((ArrayList)evt.Params["changedVars"]).To<string>());
            }
        }

        /// <summary>
        /// Room variable and group subscription events are only queued for listeners.
        /// </summary>
        private void OnRoomVariablesUpdate(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_VARIABLES_UPDATE, evt);
            serverCommands.Add(command);
        }

        private void OnSubscribeRoomGroup(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_GROUP_SUBSCRIBE, evt);
            serverCommands.Add(command);
        }

        private void OnSubscribeRoomGroupError(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, evt);
            serverCommands.Add(command);
        }

        private void OnUnsubscribeRoomGroup(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, evt);
            serverCommands.Add(command);
        }

        private void OnUnsubscribeRoomGroupError(BaseEvent evt)
        {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// Must be set before SendLogin, which reads Credentials fields directly.
        /// </summary>
        public void SetCredentials(TalsavikCredentials credentials)
        {
            Credentials = credentials;
        }

        /// <summary>
        /// Provides Host, Port and Zone to Connect and SendLogin.
        /// </summary>
        public void SetConfiguration(TalsavikConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Connects the current SmartFox instance to the host routed by GameController and the
        /// configured port; the result arrives as a CONNECTION event.
        /// </summary>
        public void Connect()
        {
            // Routing may replace the configured host; both are logged.
            string host = GameController.GetRoutedHost(Host);
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("CONNECT {0}:{1} => {2}", Host, Port, host));
            if (smartfox != null)
                smartfox.Connect(host, Port);
            else
                PSLog.E(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Can not Connect: NO SFS INSTANCE!"));
        }

        /// <summary>
        /// Logs in with the stored credentials and zone; returns false when the request could not
        /// be sent.
        /// </summary>
        public bool SendLogin()
        {
            return SendLogin(LoginUsername, LoginPassword, Zone);
        }

        /// <summary>
        /// Builds the login parameters from locale, credentials, device data, game version and any
        /// unsent deep link, then sends a LoginRequest through SendExtensionRequest.
        /// </summary>
        private bool SendLogin(string username, string password, string zone)
        {

            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("locale", Locales.Instance.LocaleCode);
            sfso.PutUtfString("environment", Credentials.Environment);
            sfso.PutUtfString("authType", Credentials.AuthType);
            sfso.PutUtfString("idDevice", DeviceIdentification.Instance.GetTalsaVikDeviceId());
            // The advertising id is sent only when one is available.
            string adId = GameController.Instance.FindAdvertisingId();
            if (!string.IsNullOrEmpty(adId))
                sfso.PutUtfString("advertisingIdentifier", adId);
            sfso.PutInt("deviceType", GameController.Instance.DeviceType);
            sfso.PutInt("deviceGameVersion", GameVersion);

            // If there is a deep link detected, and hasn't been sent to SFS, send it for marketing affiliate.
            var currentDeepLink = GameController.Instance.Connection.CurrentDeepLink;
            // Deep link fields are sent until OnLoginCompleted marks the link as sent, so a failed
            // login sends them again on the next attempt.
            if (currentDeepLink != null && !currentDeepLink.SentToSFS)
            {
                PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format("[SendLogin] Detected unsent deep link data, sending it"));

                if (currentDeepLink.Affiliate != null)
                    sfso.PutUtfString("psAffiliate", currentDeepLink.Affiliate);
                if (currentDeepLink.Promo != null)
                    sfso.PutUtfString("psPromo", currentDeepLink.Promo);
                if (currentDeepLink.Match != null)
                    sfso.PutUtfString("psMatch", currentDeepLink.Match);
            }

            // Append extra params, if any
            BaseAuthentication.ExtraParams.AddServerParams(sfso);

            // The password is handed to LogSecret separately from the rest of the logged text.
            BaseAuthentication.LogSecret(CommonLogCategories.Auth, $"sending login request... username:{username} zone:{zone} params:{sfso.GetDump()} password:", password);
            return SendExtensionRequest(new LoginRequest(username, password, zone, sfso));
        }

        /// <summary>
        /// Returns false if the logout could not be sent, in which case Reconnect does not close
        /// its mutex.
        /// </summary>
        public bool SendLogout()
        {
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("LOGOUT"));
            return SendExtensionRequest(new LogoutRequest());
        }

        /// <summary>
        /// Disconnect only when an instance exists; otherwise a warning is logged.
        /// </summary>
        public void Disconnect()
        {
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format("DISCONNECT"));
            if (smartfox != null)
                smartfox.Disconnect();
            else
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Can not Disconnect: NO SFS INSTANCE!"));
        }

        /// <summary>
        /// Reconnect by logging out and back in: OnLogout sends the login while the mutex is closed
        /// and OnLogin opens it again.
        /// </summary>
        public void Reconnect()
        {
            // Ignored when already reconnecting or not logged in.
            if (!IsReconnecting && IsLoggedIn)
            {
                // During a scene change the reconnect is deferred until ProcessPendingReconnect.
                if (Traveler.IsTraveling)
                {
                    ReconnectPending = true;
                }
                else if (SendLogout())
                {
                    // Closed only after the logout was sent, which makes IsReconnecting true for
                    // OnLogout.
                    Mutexes.ReconnectMutex.Acquire();
                }
            }
        }

        /// <summary>
        /// Runs a deferred reconnect if one was requested; the pending flag is cleared in every
        /// case.
        /// </summary>
        public void ProcessPendingReconnect()
        {
            if (!IsReconnecting && ReconnectPending)
                Reconnect();
            ReconnectPending = false;
        }

        /// <summary>
        /// Stop the automated reconnection process.
        /// </summary>
        public void AbortReconnection()
        {
            // Only stops SmartFox's automatic socket reconnection; the logout-login reconnect is
            // not affected.
            if (IsHrcReconnecting)
                smartfox.SocketClient.StopReconnection();
            else
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Can not AbortReconnection: NOT RECONNECTING!"));
        }

        /// <summary>
        /// Seconds the socket client reports for its reconnection; 0 without an instance.
        /// </summary>
        public int GetReconnectionSeconds()
        {
            return (smartfox == null || smartfox.SocketClient == null ? 0 : smartfox.SocketClient.ReconnectionSeconds);
        }

        /// <summary>
        /// Drops the socket through SmartFox's KillConnection.
        /// </summary>
        private void KillConnection()
        {
            if (smartfox != null)
                smartfox.KillConnection();
            else
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format("Can not KillConnection: NO SFS INSTANCE!"));
        }

        /// <summary>
        /// Sends "lobby.clientready" without parameters and returns whether it was sent.
        /// </summary>
        public virtual bool RequestClientReady()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            return SendExtensionRequest(CreateExtensionRequest("lobby.clientready", sfso));
        }

        /// <summary>
        /// Requests a new room with "room.new" using parameters from GetNewRoomParams.
        /// </summary>
        public virtual void RequestNewRoom(	int numPlayers, 
                                            long coins, 
                                            bool privateGame,
                                            bool roundsGame,
                                            bool? pairsGame,
                                            bool? fastGame,
                                            string[] invitees,
                                            string gameMode = null )
        {
            SFSObject sfso = GetNewRoomParams(numPlayers, coins, privateGame, roundsGame, pairsGame, fastGame, invitees, gameMode);
            SendExtensionRequest(CreateExtensionRequest("room.new", sfso));
        }


        /// <summary>
        /// Only opens the create-game popup when the current scene is the lobby.
        /// </summary>
        public virtual void RequestCreateGame()
        {
            LobbyScene lobbyScene = GameController.GetCurrentScene() as LobbyScene;
            if (lobbyScene != null)
                lobbyScene.OpenPopupCreateGame();
        }


        /// <summary>
        /// Builds room parameters, writing only the options that were given; the same builder
        /// serves room.new, room.play and room.invite.
        /// </summary>
        public virtual SFSObject GetNewRoomParams(int? numPlayers, long? coins, bool? privateGame, bool? roundsGame, bool? pairsGame, bool? fastGame, string[] invitees, string gameMode = null)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();

            // Players and coins are sent only when positive; 0 or null omits them.
            if (numPlayers.HasValue && numPlayers.Value > 0)
                sfso.PutInt("numUsers", numPlayers.Value);
            if (coins.HasValue && coins.Value > 0)
                sfso.PutLong("coinsl", coins.Value);
            if (privateGame.HasValue)
                sfso.PutBool("private", privateGame.Value);
            // "guest" is always true in these parameters.
            sfso.PutBool("guest", true);
            if (invitees != null && invitees.Length > 0)
                sfso.PutUtfStringArray("invitees", invitees);
            // A rounds game sends the current MaxRounds, which login data may have changed.
            if (roundsGame.HasValue && roundsGame.Value)
                sfso.PutInt("rounds", MaxRounds);
            if (pairsGame.HasValue)
                sfso.PutBool("pairs", pairsGame.Value);
            if (fastGame.HasValue)
                sfso.PutBool("fast", fastGame.Value);
            if (!string.IsNullOrEmpty(gameMode))
                sfso.PutUtfString("gameMode", gameMode);
            // When localized rooms are on, the preferred locale is added if not empty.
            if(FeaturesLocalizedRooms())
            {
                string lang = GetPreferedRoomLocale();
                if (!string.IsNullOrEmpty(lang))
                    sfso.PutUtfString("lang", lang);
            }
            return sfso;
        }

        /// <summary>
        /// Forced pairs mode asks for 4 players with pairs true; otherwise players 0, which omits
        /// "numUsers", and pairs false.
        /// </summary>
        public virtual void RequestPlayNow(GameMode gameMode)
        {
            RequestPlayNow(gameMode.Name, (gameMode.ForcePairs ? 4 : 0), gameMode.ForcePairs);
        }

        /// <summary>
        /// The request is sent from the loading popup callback, so it goes out only once the popup
        /// is shown.
        /// </summary>
        public virtual void RequestPlayNow(string preferedMode = null, int? players = null, bool? pairs = null)
        {
            Traveler.Instance.ShowLoadingPopup(delegate()
            {
                SFSObject sfso = GetNewRoomParams(players, null, null, null, pairs, null, null, preferedMode);
                SendExtensionRequest(CreateExtensionRequest("room.play", sfso));
            });
        }

        /// <summary>
        /// An empty password is left out of the request.
        /// </summary>
        public virtual void RequestRoomJoin(string roomName, string password = "")
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("nameRoom", roomName);
            if (!password.Equals(string.Empty))
                sfso.PutUtfString("password", password);
            SendExtensionRequest(CreateExtensionRequest("room.join", sfso));
        }

        /// <summary>
        /// Same parameters as RequestRoomJoin but sent as "room.guest".
        /// </summary>
        public virtual void RequestRoomJoinAsSpectator(string roomName, string password = "")
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("nameRoom", roomName);
            if (!password.Equals(string.Empty))
                sfso.PutUtfString("password", password);
            SendExtensionRequest(CreateExtensionRequest("room.guest", sfso));
        }

        /// <summary>
        /// Sends "room.repeat" without parameters.
        /// </summary>
        public void RequestRepeat()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("room.repeat", sfso));
        }

        /// <summary>
        /// "z" is added whenever it is not null, including an empty string.
        /// </summary>
        public void RequestUserVariables(long talsavikId, string z = null)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutLong("id", talsavikId);
            if (z != null)
                sfso.PutUtfString("z", z);
            SendExtensionRequest(CreateExtensionRequest("lobby.userVariables", sfso));
        }

        public void RequestUserProfile(long talsavikId, string z = null)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutLong("id", talsavikId);
            if (z != null)
                sfso.PutUtfString("z", z);
            SendExtensionRequest(CreateExtensionRequest("lobby.profile", sfso));
        }

        /// <summary>
        /// Unlike the two requests above, an empty "z" is left out here.
        /// </summary>
        public void RequestBasicVariables(long talsavikId, string z = null)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutLong("id", talsavikId);
            if (!string.IsNullOrEmpty(z))
                sfso.PutUtfString("z", z);
            SendExtensionRequest(CreateExtensionRequest("lobby.basicVariables", sfso));
        }

        /// <summary>
        /// Not sent while the daily bonus is marked as open.
        /// </summary>
        public void RequestDailyBonus()
        {
            if (dailyBonusOpen == false)
            {
                SFSObject sfso = (SFSObject)SFSObject.NewInstance();
                SendExtensionRequest(CreateExtensionRequest("lobby.dailybonus", sfso));
            }
        }

        /// <summary>
        /// Sends "lobby.collectbonus" without parameters.
        /// </summary>
        public void CollectDailyBonus()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.collectbonus", sfso));
        }

        public void RequestRanges()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.listRanges", sfso));
        }

        /// <summary>
        /// Starts the friend list through FriendListManager only when friends are supported.
        /// </summary>
        public void RequestLobbyListFriends()
        {
            if (FeaturesFriends())
                FriendListManager.Instance.InitFriendList();
        }

        public void RequestMiniGameQuiz() 
        {
            if ( FeaturesMiniGameQuiz() )
                QuizManager.Instance.InitQuiz();
        }

        /// <summary>
        /// Leaving during a game arms PendingShowLeaveGameCampaign so the scene can show a
        /// campaign; leaving while not playing leaves it unchanged.
        /// </summary>
        public void RequestExitRoom(bool notPlaying)
        {
            if (!notPlaying)
                PendingShowLeaveGameCampaign = true;
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutBool("notPlaying", notPlaying);
            PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format(Time.realtimeSinceStartup + " ; RequestExitRoom notPlaying?" + notPlaying));
            SendExtensionRequest(CreateExtensionRequest("room.lobby", sfso));
        }

        /// <summary>
        /// Sent to the last joined room rather than the zone.
        /// </summary>
        public void RequestManualAbsent(bool absent)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutBool("manualAbsent", absent);
            SendExtensionRequest(CreateExtensionRequest("game.manualAbsent", sfso, GetLastJoinedRoom()));
        }

        /// <summary>
        /// Answers an invitation from the named inviter with accept or decline.
        /// </summary>
        public void RequestInviteResponse(string inviter, bool response)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("inviter", inviter);
            sfso.PutBool("response", response);
            SendExtensionRequest(CreateExtensionRequest("room.inviteresponse", sfso));
        }

        /// <summary>
        /// Reports an action name with a usage count as "d" and "u".
        /// </summary>
        public void RequestHaveRewardAction(string actionName, int usages)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("d", actionName);
            sfso.PutInt("u", usages);
            SendExtensionRequest(CreateExtensionRequest("lobby.haveRewardAction", sfso));
        }

        /// <summary>
        /// A null mode sends no mode name.
        /// </summary>
        public void RequestInvite(string invitee, GameMode preferedMode)
        {
            RequestInvite(invitee, (preferedMode == null ? null : preferedMode.Name));
        }

        /// <summary>
        /// Builds mode-only room parameters and adds a single invitee.
        /// </summary>
        public void RequestInvite(string invitee, string preferedMode = null)
        {
            SFSObject sfso = GetNewRoomParams(null, null, null, null, null, null, null, preferedMode);
            sfso.PutUtfStringArray("invitees", new string[1] { invitee });
            // Sets "lang" again even if GetNewRoomParams already did, and here without the empty
            // check.
            if(FeaturesLocalizedRooms())
            {
                sfso.PutUtfString("lang", GetPreferedRoomLocale());
            }
            SendExtensionRequest(CreateExtensionRequest("room.invite", sfso));
        }

        /// <summary>
        /// Subscribes to the "chats" group, which ChatSubscribed checks.
        /// </summary>
        public void RequestSubscribeChat()
        {
            RequestSubscribeGroup("chats");
        }

        public void RequestUnsubscribeChat()
        {
            RequestUnsubscribeGroup("chats");
        }

        /// <summary>
        /// Group subscription results come back as ROOM_GROUP_SUBSCRIBE or its error event.
        /// </summary>
        public void RequestSubscribeGroup(string group)
        {
            SendExtensionRequest(new SubscribeRoomGroupRequest(group));
        }

        public void RequestUnsubscribeGroup(string group)
        {
            SendExtensionRequest(new UnsubscribeRoomGroupRequest(group));
        }

        /// <summary>
        /// Sends "lobby.resendValidationMail0" without parameters.
        /// </summary>
        public void RequestResendValidationMail()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.resendValidationMail0", sfso));
        }

        /// <summary>
        /// Sends a chat message with the chat locale; accounts not yet validated get a prompt to
        /// validate instead.
        /// </summary>
        public void SendChatMessage(string message, long toID = 0)
        {
            // Unvalidated accounts never send; without a current scene nothing happens at all.
            if (!Player.AccountValidated)
            {
                Scene currentScene = GameController.Instance.CurrentScene;
                if (currentScene == null)
                    return;

                // Accepting the prompt requests a new validation mail.
                currentScene.ShowMessage(Locales.Instance.Get("PopupError.ValidateMail"), null, delegate(bool accept) {
                    if (accept) RequestResendValidationMail();
                });
            }
            else
            {
                SFSObject sfso = new SFSObject();
                sfso.PutUtfString("m", message);
                // The chat locale code is derived from the current UI locale.
                sfso.PutUtfString("l", LocaleCodes.LocaleCodeChat(Locales.Instance.LocaleCode));
                // A positive id addresses the message to one user; 0 leaves the id out.
                if (toID > 0)
                    sfso.PutLong("id", toID);
                SendExtensionRequest(CreateExtensionRequest("lobby.message", sfso));
            }
        }

        /// <summary>
        /// Sends "campaign.list" without parameters.
        /// </summary>
        public void RequestCampaignList()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("campaign.list", sfso));
        }

        /// <summary>
        /// Shown and accepted are the same command, told apart only by "a" false or true.
        /// </summary>
        public void RequestCampaignShowed(int id)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutBool("a", false);
            sfso.PutInt("ad", id);
            SendExtensionRequest(CreateExtensionRequest("campaign.showed", sfso));
        }

        public void RequestCampaignAccepted(int id)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutBool("a", true);
            sfso.PutInt("ad", id);
            SendExtensionRequest(CreateExtensionRequest("campaign.showed", sfso));
        }
        
        /// <summary>
        /// Its reply is the "lobby.timeserver" event handled by OnReceivedTimeServer.
        /// </summary>
        public void RequestTimeServer()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.timeserver", sfso));
        }

        // Request Private Game Item
        public void RequestPrivateGameItem() 
        { 
            // The three item shortcuts request fixed equipment types with an empty zone.
            RequestItemsByEquipmentType("lobby.private.game", string.Empty); 
        }

        // Request Pairs Game Item
        public void RequestPairsGameItem() 
        { 
            RequestItemsByEquipmentType("lobby.pair.game", string.Empty); 
        }

        // Request Fast Game Item
        public void RequestFastGameItem() 
        { 
            RequestItemsByEquipmentType("lobby.fast.game", string.Empty); 
        }

        /// <summary>
        /// Request a list of items by equipment type
        /// </summary>
        /// <param name="et">Required. The equipment type for the items lists.</param>
        /// <param name="zone">Optional. Zone</param>
        public void RequestItemsByEquipmentType(string et, string zone = "")
        {
            // The result is cached by CacheItemsByEquipmentType before any listener sees it.
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("et", et);
            // The zone is always sent, also when empty.
            sfso.PutUtfString("zone", zone);

            SendExtensionRequest(CreateExtensionRequest("store.itemsByEquipmentType", sfso));
        }

        /// <summary>
        /// Stores the items of a response under its "et" key; the lookup runs only when params is
        /// an ISFSObject.
        /// </summary>
        private void CacheItemsByEquipmentType(ServerCommand cmd)
        {
            ((cmd.SmartFoxEvent.Params["params"] as ISFSObject)).Map(parms =>
            {   
                // A response without "et" is stored under the empty string.
                string et = parms.GetString("et", string.Empty);
                ISFSArray items = parms.GetArray("items");
                // A missing item array caches an empty list, which HasItemsByEquipmentType reports
                // as false.
                List<Item> itemList = (items != null
                                     ? SFSObjectWrapper<Item>.CreateFromArray(items)
                                     : new List<Item>());
                this.ItemsByEquipmentType[et] = itemList;
            });
        }

        /// <summary>
        /// True only when a non-empty list is cached for the type.
        /// </summary>
        public bool HasItemsByEquipmentType(string equipmentType)
        {
            return this.ItemsByEquipmentType.ContainsKey(equipmentType) &&
                this.ItemsByEquipmentType[equipmentType] != null &&
                this.ItemsByEquipmentType[equipmentType].Count > 0;
        }

        /// <summary>
        /// Requests inventory items for a scope, with a request id the reply can be matched
        /// against.
        /// </summary>
        public void RequestInventory(ItemScope scope, string equipmentType, int requestId)
        {
            SFSObject sfso = SFSObject.NewInstance() as SFSObject;
            // Scope is converted to the numeric form through Item.ToInt.
            sfso.PutInt("s", Item.ToInt(scope)); // make the item scope server-compliant
            sfso.PutBool("t", false);
            sfso.PutInt("c", requestId);

            // The equipment type filter is sent only when given.
            if (equipmentType != null)
            {
                sfso.PutUtfString("et", equipmentType);
            }

            SendExtensionRequest(CreateExtensionRequest("store.inventory", sfso));
        }

        /// <summary>
        /// Request all inventory items for the local player
        /// </summary>
        public void RequestOpenInventory(int equipmentTypeInventory = -1, int firstResult = -1, int maxResults = -1)
        {
            // Each limit is sent only when positive, so the defaults of -1 and any 0 leave it out.
            SFSObject sfso = SFSObject.NewInstance() as SFSObject;
            if (equipmentTypeInventory > 0)
            {
                sfso.PutInt("equipmentTypeInventory", equipmentTypeInventory);
            }

            if (firstResult > 0)
            {
                sfso.PutInt("firstResult", firstResult);
            }

            if (maxResults > 0)
            {
                sfso.PutInt("maxResults", maxResults);
            }

            // Sent with smartfox.Send directly instead of SendExtensionRequest, so the connection
            // checks and connection-lost hint of that path don't apply.
            smartfox.Send(CreateExtensionRequest("store.openInventory", sfso));
        }

        /// <summary>
        /// Requests the achievements of the given user id.
        /// </summary>
        public void RequestAchievementList(long talsavikId)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutLong("id", talsavikId);

            SendExtensionRequest(CreateExtensionRequest("lobby.achievedAchievements", sfso));
        }

        public void RequestCurrencyPacks(CurrencyType currency, string paymentMethod = null, string country = null, string zone = null)
        {
            // The currency enum is converted with CurrencyTypeConv before the request is built.
            RequestCurrencyPacks(CurrencyTypeConv.ToInt(currency), paymentMethod, country, zone);
        }

        /// <summary>
        /// Requests currency packs for one currency type and payment method.
        /// </summary>
        private void RequestCurrencyPacks(int currency, string paymentMethod = null, string country = null, string zone = null)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            // Without a payment method the project's payment platform is used.
            if (string.IsNullOrEmpty(paymentMethod))
                paymentMethod = ProjectSettings.GetPaymentPlatform();
            sfso.PutUtfString("pm", paymentMethod);
            // Country is sent only when not empty, while a zone is sent whenever it is not null.
            if (!string.IsNullOrEmpty(country))
                sfso.PutUtfString("country", country);
            sfso.PutInt("ct", currency);
            
            if (zone != null)
                sfso.PutUtfString("zone", zone);
            
            SendExtensionRequest(CreateExtensionRequest("currency.packs", sfso));
        }

        //Coin Cost
        public void RequestAllPacks(string zone = null)
        {
            // Same command as RequestCurrencyPacks but without a currency type.
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            string pm = ProjectSettings.GetPaymentPlatform();
            sfso.PutUtfString("pm", pm);

            if (zone != null)
                sfso.PutUtfString("zone", zone);

            SendExtensionRequest(CreateExtensionRequest("currency.packs", sfso));
        }

        //Coin Cost
        public void RequestCurrencyPackByUId(string uid, string zone = null)
        {
            // Requests a single pack by its uid, always with the project's payment platform.
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            string pm = ProjectSettings.GetPaymentPlatform();
            sfso.PutUtfString("pm", pm);

            if (zone != null)
                sfso.PutUtfString("zone", zone);

            sfso.PutUtfString("uid", uid);

            SendExtensionRequest(CreateExtensionRequest("currency.pack", sfso));
        }

        /// <summary>
        /// Both RequestStoreBuy overloads send the item id and the currency as "id" and "type".
        /// </summary>
        public void RequestStoreBuy(Item item, CurrencyType currency)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutInt("id", item.Id);
            sfso.PutInt("type", CurrencyTypeConv.ToInt(currency));
            SendExtensionRequest(CreateExtensionRequest("store.buy", sfso));
        }

        public void RequestStoreBuy(int id, CurrencyType currency)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutInt("id", id);
            sfso.PutInt("type", CurrencyTypeConv.ToInt(currency));
            SendExtensionRequest(CreateExtensionRequest("store.buy", sfso));
        }

        /// <summary>
        /// Uses an inventory entry; "c" carries the optional value.
        /// </summary>
        public void RequestStoreUse(long id, int value = 0)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutLong("id", id);
            sfso.PutInt("c", value);
            SendExtensionRequest(CreateExtensionRequest("store.use", sfso));
        }

        public void RequestStoreGifts()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("store.gifts", sfso));
        }

        /// <summary>
        /// The gift id is cast to int; ids above int.MaxValue wrap to other values.
        /// </summary>
        public void RequestAcceptGift(long giftID, bool accept)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutInt("g", (int)giftID);
            sfso.PutBool("a", accept);
            SendExtensionRequest(CreateExtensionRequest("store.actionGift", sfso));
        }


        /// <summary>
        /// Sent to the last joined room.
        /// </summary>
        public void RequestTimeTurnEnd()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("timeTurnEnd", sfso, GetLastJoinedRoom()));
        }

        public void RequestRankingStatus()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("ranking.rankingstatus", sfso));
        }

        /// <summary>
        /// "prev" is passed as given and "total" is always false.
        /// </summary>
        public void RequestRankingRanking(short prev = 0)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutShort("prev", prev);
            sfso.PutBool("total", false);
            SendExtensionRequest(CreateExtensionRequest("ranking.ranking", sfso));
        }
        
        /// <summary>
        /// Send to server that all the clients connected to this room are ready to start a game
        /// </summary>
        public void RequestGameStart()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("game.start", sfso, GetLastJoinedRoom()));
        }

        /// <summary>
        /// Sends the confirmation flag to the joined room.
        /// </summary>
        public void RequestGameConfirm(bool confirm)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutBool("confirm", confirm);
            SendExtensionRequest(CreateExtensionRequest("game.confirm", sfso, GetLastJoinedRoom()));
        }

        public void RequestGamePartner(long talsavikId)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutLong("id", talsavikId);
            SendExtensionRequest(CreateExtensionRequest("game.partner", sfso, GetLastJoinedRoom()));
        }

        public void RequestGuestRoom(string name, string password)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("roomName", name);
            if (!string.IsNullOrEmpty(password))
            {
                sfso.PutUtfString("password", password);
            }
            SendExtensionRequest(CreateExtensionRequest("room.guest", sfso));
        }
        
        /// <summary>
        /// Asks to be matched into a room by deep-link match code.
        /// </summary>
        public void RequestRoomMatch (string psMatch)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("psMatch", psMatch);
            SendExtensionRequest(CreateExtensionRequest("room.match", sfso));
            // server will respond with a room.new or room.leave
        }
        
        /// <summary>
        /// Request an action on the lobby
        /// </summary>
        /// <param name="action">Required. The action to be performed by the lobby </param>
        /// <param name="n">Required. The net amount the user can earn in the operation </param>
        /// <param name="idBen">Optional. The id of the benefit that will be eliminated in the operation </param>
        public void RequestLobbyAction(string action, int n, int idBen = -1)
        {
            // Builds the action parameters with the amount and, when non-negative, the benefit id.
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("d", action);
            sfso.PutInt("u", n);
            // -1 means no benefit, so the key is left out.
            if (idBen > -1)
                sfso.PutInt("idBenefit", idBen);

            // This action first triggers a separate "social.invite" action with the same amount
            // and no benefit; that nested call is not the same action, so it doesn't recurse
            // further.
            if (action.Equals("inviteAllFriendsDirectPrize")) //All Actions compatibility
                RequestLobbyAction("social.invite", n, -1);

            // The original action is sent after the compatibility one.
            RequestLobbyAction (action, sfso);
        }

        /// <summary>
        /// Request an action on the lobby
        /// </summary>
        /// <param name="action"> Required. The action to be performed by the lobby </param>
        /// <param name="parameters"> Required. An SFSObject containing the extra data needed for the round (no default] </param>
        public void RequestLobbyAction (string action, ISFSObject parameters) 
        {      
            // Sends any prepared parameters as "lobby.action".
            SendExtensionRequest(CreateExtensionRequest("lobby.action", parameters));
        }

        /// <summary>
        /// Sends the promo uid as "promo".
        /// </summary>
        public void RequestGrantFastPromo(string uid)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("promo", uid);
            SendExtensionRequest(CreateExtensionRequest("campaign.grantFastPromo", sfso));
        }

        public void RequestDoubleOrNothingStatus()
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("doubleOrNothing.status", sfso, GetLastJoinedRoom()));
        }

        /// <summary>
        /// Sends whether to play and the attempt count to the joined room.
        /// </summary>
        public void RequestDoubleOrNothingExecute(bool accept, int attempts = 1)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutBool("play", accept);
            sfso.PutInt("attempts", attempts);
            SendExtensionRequest(CreateExtensionRequest("doubleOrNothing.execute", sfso, GetLastJoinedRoom()));
        }

        /// <summary>
        /// The currency enum is cast directly to int here.
        /// </summary>
        public void RequestDeleteCurrency(string reason, long tip, CurrencyType currency)
        {
            SFSObject sfso = (SFSObject)SFSObject.NewInstance();
            sfso.PutUtfString("reason", reason);
            sfso.PutLong("amount", tip);
            sfso.PutInt("currencyType", (int)currency);
            SendExtensionRequest(CreateExtensionRequest("lobby.deleteCurrency", sfso));
        }

        /// <summary>
        /// Sends the user's report text and the chat text.
        /// </summary>
        public void SendLobbyReport(string userMessage, string chatText)
        {
            var sfso = new SFSObject();
            sfso.PutUtfString("m", userMessage);
            sfso.PutUtfString("h", chatText);
            SendExtensionRequest(CreateExtensionRequest("lobby.report", sfso));
        }

        /// <summary>
        /// With test true the same command is sent with that flag set.
        /// </summary>
        public void RequestChangeNickName(string newNick, bool test = false)
        {
            var sfso = new SFSObject();
            sfso.PutUtfString("nickname", newNick);
            sfso.PutBool("test", test);
            SendExtensionRequest(CreateExtensionRequest("lobby.changeNickname", sfso));
        }

        #region tournaments

        /// <summary>
        /// Request tournament info for the indicated round
        /// </summary>
        /// <param name="idRound">Round id</param>
        public void RequestTournamentInfo(int idRound)
        {
            // These tournament requests carry no data except the round id here.
            SFSObject sfso = new SFSObject();
            sfso.PutInt("idRound", idRound);
            SendExtensionRequest(CreateExtensionRequest("tournament.info", sfso));
        }

        /// <summary>
        /// Request tournament info for the current round
        /// </summary>
        public void RequestTournamentInfo()
        {
            // Same command without "idRound".
            SFSObject sfso = new SFSObject();
            SendExtensionRequest(CreateExtensionRequest("tournament.info", sfso));
        }

        /// <summary>
        /// Request next tournament round info
        /// </summary>
        public void RequestTournamentNext()
        {
            SFSObject sfso = new SFSObject();
            SendExtensionRequest(CreateExtensionRequest("tournament.next", sfso));
        }

        public void RequestTournamentJoin()
        {
            SFSObject sfso = new SFSObject();
            SendExtensionRequest(CreateExtensionRequest("tournament.join", sfso));
        }

        public void RequestRoomPlayTournament()
        {
            SFSObject sfso = new SFSObject();
            SendExtensionRequest(CreateExtensionRequest("room.playTournament", sfso));
        }

        /// <summary>
        /// Retrieve the id for the next round of the indicated tournament. 
        /// </summary>
        /// <param name="tournament"></param>
        /// <returns>Returns the next round index or -1 if none is available</returns>
        public static int GetTournamentNextRound(Tournament tournament)
        {
            // Stays -1 only when the tournament or its rounds are missing or empty.
            int nextRound = -1;

            GameClient gc = GameClient.Instance;
            // Round ends are compared with AdjustedServerTime, so the result depends on a prior
            // time sync.
            if (tournament != null && tournament.Rounds != null && tournament.Rounds.Count > 0)
            {
                // With rounds present the search starts at the first round.
                nextRound = 0;
                for (int j = 0; j < tournament.Rounds.Count; j++)
                {
                    TournamentRound round = tournament.Rounds[j];
                    // Each ended round moves the result past it: with three rounds of which the
                    // first two have ended it returns 2; when all have ended it returns
                    // Rounds.Count, one past the last index.
                    if (round.End < gc.AdjustedServerTime)
                        nextRound = j + 1;
                }
            }

            return nextRound;
        }

        #endregion tournaments

        /// <summary>
        /// Pays the tip in its configured currency when the player has enough, otherwise opens the
        /// packs of that currency.
        /// </summary>
        public void PalomasTips()
        {
            //Get tip prices from game server
            CurrencyType tipCurrency = GetPalomasTipCurrency();
            // Price and currency are chosen independently, each from its own list.
            long tipPrice = GetPalomasTipPrice();

            //Any currency available at the player can buy this tip
            if (Player.UserVariables.HasEnoughCurrency(tipCurrency, tipPrice))
            {
                // The tip is paid by deleting currency with the DEL_CURRENCY_TIPS reason.
                RequestDeleteCurrency(DEL_CURRENCY_TIPS, tipPrice, tipCurrency);
            }
            else //Open store for any currency
            {
                // Not enough currency opens the packs for that same currency.
                RequestCurrencyPacks(tipCurrency);
            }
        }
        
        /// <summary>
        /// Picks the tip price from the "amount" list in the global "game.palomastips" dictionary.
        /// </summary>
        public int GetPalomasTipPrice()
        {
            Hashtable tip = GameController.GetGlobalDict("game.palomastips");
            if (tip != null)
            {
                // Missing "amount" gives the one-element list [900].
                List<int> amount = tip.GetList("amount", new List<int>{900});
                //Can use A/B testing here
                return amount[Player.UserVariables.GetTestANIndex(amount.Count)];
            }
            // Without the dictionary the price is 900.
            return 900;
        }
        
        /// <summary>
        /// Same selection scheme for the currency; the default is Coins.
        /// </summary>
        public CurrencyType GetPalomasTipCurrency()
        {
            Hashtable tip = GameController.GetGlobalDict("game.palomastips");
            if (tip != null)
            {
                List<CurrencyType> currency = tip.GetList("currency", new List<int>{(int)CurrencyType.Coins}).ToEnumList<CurrencyType>();
                //Can use A/B testing here
                return currency[Player.UserVariables.GetTestANIndex(currency.Count)];
            }
            return CurrencyType.Coins;
        }

        /// <summary>
        /// Looks up "game.deletecurrency.&lt;reason&gt;", for example
        /// "game.deletecurrency.tipsStewardess", and selects an amount by the player's test index.
        /// </summary>
        public long GetDelCurrencyPrice(string reason, long defaultValue)
        {
            Hashtable currencies = GameController.GetGlobalDict(string.Format("game.deletecurrency.{0}", reason));
            if (currencies != null)
            {
                List<long> amount = currencies.GetList("amount", new List<long> { defaultValue });
                //Can use A/B testing here
                return amount[Player.UserVariables.GetTestANIndex(amount.Count)];
            }
            return defaultValue;
        }

        /// <summary>
        /// Currency counterpart of GetDelCurrencyPrice with the same key and selection.
        /// </summary>
        public CurrencyType GetDelCurrencyCurrency(string reason, CurrencyType defaultValue)
        {
            Hashtable currencies = GameController.GetGlobalDict(string.Format("game.deletecurrency.{0}", reason));
            if (currencies != null)
            {
                List<CurrencyType> currency = currencies.GetList("currency", new List<int> { (int)defaultValue }).ToEnumList<CurrencyType>();
                //Can use A/B testing here
                return currency[Player.UserVariables.GetTestANIndex(currency.Count)];
            }
            return defaultValue;
        }

        #region Benefits

        /// <summary>
        /// The benefit helpers return null or false while there is no Player.
        /// </summary>
        public Benefit FindBenefit(string description)
        {
            return (Player == null ? null : Player.FindBenefit(description));
        }

        public Benefit FindBenefit(Benefit.BenefitDesc description)
        {
            return (Player == null ? null : Player.FindBenefit(description));
        }

        public bool HasBenefit(string description)
        {
            return (Player != null && Player.HasBenefit(description));
        }

        public bool HasBenefit(Benefit.BenefitDesc description)
        {
            return (Player != null && Player.HasBenefit(description));
        }

        /// <summary>
        /// Empty hook called when the player's benefits change; subclasses override it.
        /// </summary>
        protected virtual void OnPlayerBenefitsUpdated()
        {
        }

        #endregion Benefits

        // -------------------------
        // Subsystems
        // -------------------------

        protected virtual IShouter SpawnShouter()
        {
            // No shouter by default; StartupSubsystems logs a warning and Shouter stays null.
            return null;
        }
        protected virtual IAnimationManager SpawnAnimationManager()
        {
            return null;
        }
        /// <summary>
        /// User settings default to the shared DefaultUserSettingsManager.
        /// </summary>
        protected virtual TaldaRio.Settings.ISettingsManager SpawnUserSettingsManager()
        {
            return TaldaRio.Settings.DefaultUserSettingsManager.GetInstance();
        }

        /// <summary>
        /// Calls the three spawn hooks once during OnAwake and warns for each one that returns
        /// null.
        /// </summary>
        private void StartupSubsystems()
        {
            // Subclass overrides run here, during Awake of the singleton.
            Shouter = SpawnShouter();
            if(Shouter == null)
            {
                PSLog.W(CommonLogCategories.Shouter).Invoke(PSLog.Format("Failed to spawn shouter for game. Common shouter logic won't run!"));
            }
            AnimManager = SpawnAnimationManager();
            if (AnimManager == null)
            {
                PSLog.W(CommonLogCategories.AnimationManager).Invoke(PSLog.Format("Failed to spawn AnimationManager for game. Common animation logic won't run!"));
            }
            // Both static settings helpers below use this manager and fail if it is null.
            UserSettingsManager = SpawnUserSettingsManager();
            if (UserSettingsManager == null)
            {
                PSLog.W(CommonLogCategories.UserSettings).Invoke(PSLog.Format("Failed to spawn UserSettingsManager for game. User settings might be broken or unusable!"));
            }
        }

        /// <summary>
        /// Saves only, passing onFinished to the manager.
        /// </summary>
        public static void SaveUserSettings(System.Action<bool> onFinished = null)
        {
            Instance.UserSettingsManager.SyncSettings(TaldaRio.Settings.SyncSettingsState.SaveOnly, onFinished);
        }

        /// <summary>
        /// Loads settings from local storage only.
        /// </summary>
        public static void LoadLocalSettings()
        {
            Instance.UserSettingsManager.LoadLocalSettings();
        }

        #region Admin

        /// <summary>
        /// Reply sent back to an admin client; ToHash and FromHash convert it for the network
        /// message.
        /// </summary>
        public struct AdminCommandResponse
        {
            public AdminCommandResponseType Type;
            public Hashtable Data;

            public AdminCommandResponse(AdminCommandResponseType type, Hashtable data)
            {
                this.Type = type;
                this.Data = data;
            }

            /// <summary>
            /// Builds a reply from a received table; a conversion failure is logged and gives
            /// UnkownResponse with null data.
            /// </summary>
            public static AdminCommandResponse FromHash(Hashtable hash)
            {
                try
                {
                    AdminCommandResponseType type = hash.GetEnum<AdminCommandResponseType>("type", AdminCommandResponseType.UnkownResponse);
                    Hashtable data = hash.GetHash("data", new Hashtable());

                    return new AdminCommandResponse(type, data);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    return new AdminCommandResponse(AdminCommandResponseType.UnkownResponse, null);
                }
            }

            public Hashtable ToHash()
            {
                try
                {
                    Hashtable hash = new Hashtable();
                    // The type is stored as its int value.
                    hash.Add("type", Convert.ToInt32(Type));
                    hash.Add("data", Data);

                    return hash;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    return new Hashtable();
                }
            }
        }

        /// <summary>
        /// Result codes reported by FinishCommand to the admin client.
        /// </summary>
        public enum AdminCommandResponseType
        {
            UnkownResponse = -1,

            /// <summary>
            /// The command was successfully executed
            /// </summary>
            Success = 0,

            /// <summary>
            /// An error happened on the game instance
            /// </summary>
            Error = 1,

            /// <summary>
            /// The player is not an admin, and so the admin menu prefab was not initialized/executed
            /// </summary>
            NoAdminMenu = 2
        }

        /// <summary>
        /// Commands an admin client can send; the game-specific slots get their meaning from
        /// whatever a subclass registers for them.
        /// </summary>
        public enum AdminCommandType
        {
            UnkownCommand = -1,

            KillConnection = 0,
            ToggleRemoteLogging,

            GameCommand1,
            GameCommand2,
            GameCommand3,
            GameCommand4,
            GameCommand5,
            GameCommand6,
            GameCommand7,
            GameCommand8,
            GameCommand9,
            GameCommand10
        }

        /// <summary>
        /// One admin command, with the client that sent it so FinishCommand can reply.
        /// </summary>
        public struct AdminCommand
        {
            public AdminCommandType Type;
            public Hashtable Data;
            public NetSocketAdmin Client;

            /// <summary>
            /// Every constructor sets Id to 0; FinishCommand sends this Id back with the reply.
            /// </summary>
            public int Id;

            /// <summary>
            /// Commands built here have no client, so their FinishCommand only logs.
            /// </summary>
            public AdminCommand(AdminCommandType commandType)
            {
                this.Type = commandType;
                this.Data = null;
                this.Client = null;
                this.Id = 0;
            }

            public AdminCommand(AdminCommandType commandType, Hashtable data)
            {
                this.Type = commandType;
                this.Data = data;
                this.Client = null;
                this.Id = 0;
            }

            public AdminCommand(AdminCommandType commandType, Hashtable data, NetSocketAdmin client)
            {
                this.Type = commandType;
                this.Data = data;
                this.Client = client;
                this.Id = 0;
            }

            /// <summary>
            /// Builds a command from a received table; failures are logged and give UnkownCommand
            /// without data or client.
            /// </summary>
            public static AdminCommand FromHash(Hashtable hash, NetSocketAdmin client = null)
            {
                try
                {
                    AdminCommandType type = hash.GetEnum<AdminCommandType>("type", AdminCommandType.UnkownCommand);
                    Hashtable data = hash.GetHash("data", new Hashtable());

                    return new AdminCommand(type, data, client);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    return new AdminCommand(AdminCommandType.UnkownCommand, null, null);
                }
            }

            /// <summary>
            /// Mirror of FromHash: the type as int plus the data table.
            /// </summary>
            public Hashtable ToHash()
            {
                try
                {
                    Hashtable hash = new Hashtable();
                    hash.Add("type", Convert.ToInt32(Type));
                    hash.Add("data", Data);

                    return hash;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    return new Hashtable();
                }
            }

            /// <summary>
            /// Sends the result with this command's Id to its client when one is set, and always
            /// logs the result.
            /// </summary>
            public bool FinishCommand(AdminCommandResponseType response, Hashtable data)
            {
                if (Client != null)
                    Client.Send(new NetAdminServer.NetAdminMessage(Id, NetAdminServer.AdminServerMessageType.AdminResponse, new AdminCommandResponse(response, data).ToHash()));
                PSLog.W(CommonLogCategories.Admin).Invoke(PSLog.Format("Admin Command finished: {0} response {1}", Type, response));
                return false;
            }
            /// <summary>
            /// Shortcut with no data.
            /// </summary>
            public bool FinishCommand(AdminCommandResponseType response)
            {
                return FinishCommand(response, null);
            }
        }

        /// <summary>
        /// Sends a request to the admin server with a command argument
        /// </summary>
        /// <param name="action">Four letters string which determines the possible actions</param>
        public virtual void RequestAdminAction(string action)
        {
             // Sends the action string as "value" of "lobby.admin".
             SFSObject sfso = (SFSObject)SFSObject.NewInstance();
             sfso.PutUtfString("value", action);
             SendExtensionRequest(CreateExtensionRequest("lobby.admin", sfso));
        }

        /// <summary>
        /// Opens up the admin server
        /// </summary>
        public void StartAdminServer()
        {
            // Creates the server on first use and initializes it whenever it is not listening.
            if (adminServer == null || !adminServer.IsListening)
            {
                if (adminServer == null)
                {
                    adminServer = new NetAdminServer("AdminServer");
                }

                adminServer.Init();
            }
        }

        /// <summary>
        /// Kills the admin server
        /// </summary>
        public void StopAdminServer()
        {
            // Closes and drops the server only while it listens.
            if (adminServer != null && adminServer.IsListening)
            {
                adminServer.Close();
                adminServer = null;
            }
        }

        /// <summary>
        /// Checks if the the admin server is active
        /// </summary>
        /// <returns>True if the server is online and waiting for connections</returns>
        public bool IsAdminServerActive()
        {
            // True only while the server exists and listens.
            return adminServer != null && adminServer.IsListening;
        }

        /// <summary>
        /// Checks if the remote log is enabled
        /// </summary>
        /// <returns>True if the game is sending SFS event information to the remote debugger</returns>
        public bool IsRemoteLogActive()
        {
            return adminServer != null && adminServer.EnableRemoteLog;
        }

        /// <summary>
        /// No effect while the admin server does not exist.
        /// </summary>
        public void EnableRemoteLog(bool enable)
        {
            if (adminServer != null)
            {
                adminServer.EnableRemoteLog = enable;
            }
        }

        /// <summary>
        /// Flips the remote log based on its current state.
        /// </summary>
        public void ToggleRemoteLog()
        {
            EnableRemoteLog(!IsRemoteLogActive());
        }

        /// <summary>
        /// Instantiates the admin menu prefab for admin players only, records it as pinned and sets
        /// the flag.
        /// </summary>
        private void OpenAdminMenu()
        {
            if (adminMenu == null && IsPlayerAdmin())
            {
                adminMenu = Instantiate(Redirector.LoadResource("Prefabs/Admin/OldAdminMenu")) as GameObject;
                // The pref remembers that the menu was open.
                PlayerPrefs.SetInt(ADMIN_MENU_PREF, 1);
                enableAdminMenu = true;
            }
        }

        /// <summary>
        /// Destroys the menu if present; the flag is cleared in every case.
        /// </summary>
        private void CloseAdminMenu(bool forceClose = false)
        {
            if (adminMenu != null)
            {
                Utils.Destroy(adminMenu);
                // A forced close, as on login and logout, keeps the stored pin state.
                if (!forceClose)
                    PlayerPrefs.SetInt(ADMIN_MENU_PREF, 0);
            }
            enableAdminMenu = false;
        }

        /// <summary>
        /// Commands arrive through SendAdminCommand and are drained by HandleAdminCommands each
        /// update; the lock guards this list.
        /// </summary>
        private List<AdminCommand> deferredAdminCommands = new List<AdminCommand>();
        /// <summary>
        /// One multicast delegate per command type.
        /// </summary>
        private Dictionary<AdminCommandType, OnAdminCommandDelegate> adminCommandListeners = new Dictionary<AdminCommandType, OnAdminCommandDelegate>();

        public delegate void OnAdminCommandDelegate(AdminCommand command);

        /// <summary>
        /// Only queues the command; it runs on the next OnUpdate for an admin player.
        /// </summary>
        public void SendAdminCommand(AdminCommand command)
        {
            lock (deferredAdminCommands)
            {
                deferredAdminCommands.Add(command);
            }
        }

        /// <summary>
        /// Removes the same delegate first, so registering it twice still calls it once.
        /// </summary>
        public void RegisterAdminCommand(AdminCommandType command, OnAdminCommandDelegate listener)
        {
            UnregisterAdminCommand(command, listener);

            // A key whose delegate was removed may hold null, and += then makes the listener the
            // only entry.
            if (!adminCommandListeners.ContainsKey(command))
                adminCommandListeners.Add(command, listener);
            else
                adminCommandListeners[command] += listener;
        }

        /// <summary>
        /// Unregistering may leave the key with a null delegate, which HandleAdminCommands skips.
        /// </summary>
        public void UnregisterAdminCommand(AdminCommandType command, OnAdminCommandDelegate listener)
        {
            if (adminCommandListeners.ContainsKey(command))
                adminCommandListeners[command] -= listener;
        }

        /// <summary>
        /// The menu counts as enabled only for admin players.
        /// </summary>
        public bool IsAdminMenuEnabled()
        {
            return EnableAdminMenu && IsPlayerAdmin();
        }

        /// <summary>
        /// Runs the queued admin commands for admin players; for others they remain queued.
        /// </summary>
        private void HandleAdminCommands()
        {
            if (IsPlayerAdmin())
            {
                List<AdminCommand> pending = null;

                // Copies and clears under the lock, then calls listeners outside it, so a listener
                // that queues another command does not block and that command runs on a later
                // update.
                lock (deferredAdminCommands)
                {
                    if (deferredAdminCommands.Count > 0)
                    {
                        pending = new List<AdminCommand>(deferredAdminCommands);
                        deferredAdminCommands.Clear();
                    }
                }

                if (pending != null)
                {
                    foreach (var command in pending)
                    {
                        OnAdminCommandDelegate listener;
                        // Commands without a listener are dropped silently.
                        if (adminCommandListeners.TryGetValue(command.Type, out listener) && listener != null)
                            listener(command);
                    }
                }
            }
        }

        /// <summary>
        /// Kills the SmartFox connection on admin request and reports the outcome to the sender.
        /// </summary>
        public void AdminKillConnection(AdminCommand command)
        {
            // Non-admin players get NoAdminMenu and nothing else happens.
            if (!IsPlayerAdmin())
            {
                command.FinishCommand(AdminCommandResponseType.NoAdminMenu);
                return;
            }

            AdminCommandResponseType type = AdminCommandResponseType.Error;
            // Only a connected or connecting instance is killed and reported as Success; otherwise
            // the reply is Error.
            if (smartfox != null && (smartfox.IsConnected || smartfox.IsConnecting))
            {
                PSLog.W(CommonLogCategories.Admin).Invoke(PSLog.Format("DEBUG: Killing Connection"));
                smartfox.KillConnection();
                type = AdminCommandResponseType.Success;
            }
            command.FinishCommand(type);
        }

        /// <summary>
        /// Same toggle as ToggleSmartfoxDebug.
        /// </summary>
        public void AdminToggleSFSDebug()
        {
            if (smartfox != null)
                smartfox.Debug = !smartfox.Debug;
        }

        /// <summary>
        /// Toggles the activation of the admin menu
        /// </summary>
        public void ToggleAdminMenu()
        {
            // Goes through the EnableAdminMenu setter, which opens or closes the menu.
            EnableAdminMenu = !EnableAdminMenu;
        }

        #endregion Admin

        /// <summary>
        /// Opens the matching "added" popup for coins, credits or experience with the amount; other
        /// currencies or no scene show nothing.
        /// </summary>
        public virtual void OpenPopupCurrencyAdded(CurrencyType type, int amount = 0)
        {
            Scene currentScene = GameController.GetCurrentScene();
            if (currentScene != null)
            {
                // OpenPopupUnique is used for each type, so repeated calls go through the scene's
                // unique-popup handling.
                switch (type)
                {
                    case CurrencyType.Coins:
                        currentScene.OpenPopupUnique<PopupCoinsAdded>(p => p.Init(amount), null);
                        break;
                    case CurrencyType.Credits:
                        currentScene.OpenPopupUnique<PopupCreditsAdded>(p => p.Init(amount), null);
                        break;
                    case CurrencyType.Exp:
                        currentScene.OpenPopupUnique<PopupExpAdded>(p => p.Init(amount), null);
                        break;
                    default:
                        break;
                }
            }
        }

        #region IMutable implementation

        /// <summary>
        /// Closing move to handle resources that are expected to freeze when the camera is.
        /// </summary>
        private void OnFreezeCamera()
        {
            // Called when CameraFreezeMutex closes; forwards the freeze to the current scene.
            GameController.GetCurrentScene().Map<Scene>(cs => cs.OnFreezeCamera());
        }
        /// <summary>
        /// Opening mutexes to handle resources that are expected to unfreeze when the camera is.
        /// </summary>
        private void OnUnfreezeCamera()
        {
            // Called when CameraFreezeMutex opens; forwards the unfreeze to the current scene.
            GameController.GetCurrentScene().Map<Scene>(cs => cs.OnUnfreezeCamera());
        }

        #endregion  // IMutable implementation

        /// <summary>
        /// Event called before the game loads a new scene
        /// </summary>
        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            // Only calls the base behaviour.
            base.OnTravelToSceneStarted(prevScene, newScene);
        }

        /// <summary>
        /// Stores the master bundle configuration once the initial bundle is downloaded.
        /// </summary>
        public virtual void OnInitialBundleDownloaded(AssetBundleManager.MasterBundleConfig masterBundle)
        {
            InitialMasterBundle = masterBundle;
        }
        public virtual void OnInitialSetupFinished()
        {
            // GameModes is null until this runs, and LastGameMode needs it.
            GameModes = InitGameModes(); //Initialize server-side game modes
        }

        /// <summary>
        /// Sorted by Id and never empty after OnInitialSetupFinished.
        /// </summary>
        public List<GameMode> GameModes { get; private set; }

        public static AssetBundleManager.MasterBundleConfig GetMasterBundle(string masterBundle)
        {
            // Reads "bundle_config.<name>" from the bundle properties, for example
            // "bundle_config.initial"; the result may be null when there is no configuration.
            return AssetBundleManager.MasterBundleConfig.CreateOrNull(GetBundleGameDict(string.Format("{0}.{1}", BUNDLE_CONFIG_PROP, masterBundle)));
        }

        /// <summary>
        /// Always null, so bundle lookups pass no local dictionary to the global property getters.
        /// </summary>
        public static Hashtable GetLocalGamePropDict()
        {
            // Building with the new game architecture system, no properties provided from the game are in-game
            return null;
        }

        /// <summary>
        /// The bundle getters all read from the bundle properties set with the same local
        /// dictionary; each returns its default when the path is missing.
        /// </summary>
        public static Hashtable GetBundleGameDict(string path, Hashtable defaultValue = null)
        {
            return GameController.GetGlobalDict(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }

        public static ArrayList GetBundleGameArray(string path, ArrayList defaultValue = null)
        {
            return GameController.GetGlobalArray(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }

        public static string GetBundleGameString(string path, string defaultValue = "")
        {
            return GameController.GetGlobalString(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }

        public static int GetBundleGameInt(string path, int defaultValue = 0)
        {
            return GameController.GetGlobalInt(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }

        public static float GetBundleGameFloat(string path, float defaultValue = 0)
        {
            return GameController.GetGlobalFloat(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }

        public static bool GetBundleGameFlag(string path, bool defaultValue = false)
        {
            return GameController.GetGlobalFlag(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }
    }// <---- GameClient
}
