/*
 * Acts as the long-lived hub of the app. When it wakes and starts, it wires up Facebook, gifts,
 * downloads and the network connection, and each frame it drives callbacks for registered update
 * handlers and action nodes. It relays connection, travel, pause and gift events to static
 * delegates, instance events and the global event manager. It also owns the global configuration:
 * property tables are read from JSON files in persistent storage at start and gaps are filled from
 * serialized defaults. A server-delivered property list later replaces them, filtered by original
 * or clone project, merged with version patches and turned into a host routing table, and static
 * getters resolve dotted paths such as "game.reporter.log_lines" against these tables for the rest
 * of the code.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.SceneManagement;

using XUPorterJSON;

using TaldaRio.Analytics;
using TaldaRio.Extensions;
using PriroVio;
using TaldaRio.Flurry;
using TaldaRio.FacebookSDK;
using TaldaRio.Events;
using TaldaRio.UI.UITypes;

namespace TaldaRio
{
    public class GameController : PersistentSingleton<GameController,ShowInHierarchyNoSpawn>
    {
        public const float PS_WWW_TIMEOUT = 30f;
        /// <summary>
        /// Dotted path of the global-properties dictionary whose entries are copied into the host
        /// routing table, with lowercased keys, at the end of OnReceivedGlobalProperties.
        /// </summary>
        public const string HOST_ROUTES_PROP = "game.conf.hostroutes";

        /// <summary>
        /// Travel delegates are static, so listeners can subscribe through the class without
        /// reaching the instance; the add and remove accessors only combine into the private
        /// delegate fields.
        /// </summary>
        public delegate void OnTravelDelegate(string prevScene, string newScene);
        private static OnTravelDelegate m_OnTravelComplete;
        public static event OnTravelDelegate OnTravelComplete { add { m_OnTravelComplete += value; } remove { m_OnTravelComplete -= value; } }
        private static OnTravelDelegate m_OnTravelStart;
        public static event OnTravelDelegate OnTravelStart { add { m_OnTravelStart += value; } remove { m_OnTravelStart -= value; } }

        /// <summary>
        /// Raised from OnConnectionJobChanged when the connection is idle and ready; unlike the
        /// travel events, these belong to the instance.
        /// </summary>
        public delegate void OnLoginCompletedDelegate();
        private OnLoginCompletedDelegate m_OnLoginCompleted;
        public event OnLoginCompletedDelegate OnLoginCompleted { add { m_OnLoginCompleted += value; } remove { m_OnLoginCompleted -= value; } }
        
        /// <summary>
        /// Raised from OnConnectionJobChanged when the connection is idle but not ready.
        /// </summary>
        public delegate void OnLogoutCompletedDelegate();
        private OnLogoutCompletedDelegate m_OnLogoutCompleted;
        public event OnLogoutCompletedDelegate OnLogoutCompleted { add { m_OnLogoutCompleted += value; } remove { m_OnLogoutCompleted -= value; } }
        
        //Public Properties
        //Interfaces, Controllers, Views, Helpers, Commands       
        public GameClient Client { get { return GameClient.Instance; } }
        /// <summary>
        /// Assigned in OnStart, so it is null during OnAwake; NotifyConnectionChanged and
        /// OnConnectionJobChanged dereference it without a check.
        /// </summary>
        public TalsavikConnection Connection { get; private set; }

        // Facebook SDK
        public FacebookController FBController { get; private set; }
        /// <summary>
        /// Both are set in OnStart through GetOrAddComponent on this object, so they are null
        /// before the first Start.
        /// </summary>
        public GiftController GiftController { get; private set; }
        public DownloadController DownloadController { get; private set; }

        public bool BlockInputForAd { get; set; }

        /// <summary>
        /// Each scene-kind flag reads false while no current scene is set, so callers need no null
        /// check.
        /// </summary>
        public bool IsLogin { get { return (CurrentScene != null) ? CurrentScene.IsLogin : false; } }
        public bool IsLobby { get { return (CurrentScene != null) ? CurrentScene.IsLobby : false; } }
        public bool IsGame { get { return (CurrentScene != null) ? CurrentScene.IsGame : false; } }

        [HideInInspector]
        public Scene CurrentScene;
        
        /// <summary>
        /// The try/catch turns a failure while reaching the singleton into a logged null instead of
        /// an exception, and a missing instance also yields null.
        /// </summary>
        public static Scene GetCurrentScene()
        {
            try
            {
                return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance == null ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
            }
            catch 
            {
                PSLog.L( CommonLogCategories.Scene,true)(PSLog.Format("Trying to access invalid current scene. Are you traveling?"));
                return null;
            }
        }

        /// <summary>
        /// Does nothing when no instance exists; a failure while reaching it is logged rather than
        /// thrown.
        /// </summary>
        public static void SetCurrentScene(Scene newScene)
        {
            try
            {
                if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null)
                {
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene = newScene; 
                }
            }
            catch
            {
                PSLog.L( CommonLogCategories.Scene,true)(PSLog.Format("Trying to set invalid current scene. Are you traveling?"));
            }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads or writes it.
        /// </summary>
        public Scene.SceneType PreviousSceneType { get; set; }

        //Public Vars
        public enum EnvironmentType
        {
            Dev,
            Demo,
            Production
        }

        /// <summary>
        /// Filled by SetupEnvironment from project settings during OnAwake, together with GameHost
        /// and FacebookAppId.
        /// </summary>
        public EnvironmentType Env { get; private set; }

        [HideInInspector]
        public string GameHost { get; private set; }
        [HideInInspector]
        public string FacebookAppId { get; private set; }

        public int DeviceType
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the Android advertising ID through JNI: the Unity player's current activity is
        /// passed to the Play services AdvertisingIdClient, and getId is called on the returned
        /// info object. Any exception along the way is logged as a warning and returns null, so
        /// callers must handle a null ID.
        /// </summary>
        public string FindAdvertisingId()
        {
            try
            {
                var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                var client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                var adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
                return adInfo.Call<string>("getId");
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error ocurred while trying to retrieve AdvertisingId: " + e);
                return null;
            }
        }

        /// <summary>
        /// Builds a multi-line text block of app and device facts. It reads
        /// GameController.Instance, Locales.Instance and GameClient.Instance directly, so all three
        /// must be available before it is called.
        /// </summary>
        public static string GetDeviceInfo()
        {
            var sb = new StringBuilder();
            sb.Append("\nGENERAL:");
            sb.AppendFormat("\n - Env: {0}", GameController.Instance.Env);
            sb.AppendFormat("\n - Platform: {0}", ProjectSettings.GetPlatformLabel());
            sb.AppendFormat("\n - Locale: {0}", Locales.Instance.LocaleCode);
            sb.AppendFormat("\n - Game: {0}", ProjectSettings.GetGameName());
            sb.AppendFormat("\n - ParentGame: {0}", ProjectSettings.GetParentName());
            sb.AppendFormat("\n - Version: v{0} [{1}]", GameClient.Instance.GameVersionLabel, GameClient.Instance.GameVersion);
            sb.AppendFormat("\n - IdUser: {0}", GameClient.Instance.IdUser);
            sb.Append("\n\nDEVICE:");
            sb.AppendFormat("\n - DPI: {0}", Screen.dpi);
            sb.AppendFormat("\n - Resolution: {0}x{1}", Screen.width, Screen.height);
            sb.AppendFormat("\n - ttk2d Platform: {0}", tk2dSystem.CurrentPlatform);
            sb.AppendFormat("\n - Memory: {0}", SystemInfo.systemMemorySize);
            sb.AppendFormat("\n - GPU Memory: {0}", SystemInfo.graphicsMemorySize);
            sb.AppendFormat("\n - CPU: {0} ({1})", SystemInfo.processorType, SystemInfo.processorCount);
            sb.AppendFormat("\n - Model: {0} ({1} - {2})", SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType);
            sb.AppendFormat("\n - UID: {0}", SystemInfo.deviceUniqueIdentifier);
            sb.AppendFormat("\n - OS: {0}", SystemInfo.operatingSystem);
            return sb.ToString();
        }

        /// <summary>
        /// The order matters: SetupEnvironment runs before anything reads Env, GameHost or
        /// FacebookAppId. The Facebook controller is attached here, while the gift and download
        /// controllers are attached in OnStart.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            Logger.Instance.RegisterCallback();
            VelteVioController.GetInstance();
            SetupEnvironment();
            Locales.GetInstance().InitLocales();
            FBController = this.GetOrAddComponent<FacebookController>();
        }

        protected override void OnStart()
        {
            // Runs first, so the property tables are filled from disk and defaults before any
            // controller created below can read them through the global getters.
            InitSavedGlobalProperties();

            GiftController = this.GetOrAddComponent<GiftController>();
            // The lambdas forward to the virtual handlers, so subclass overrides receive the gift
            // events.
            GiftController.OnGiftsReceived += (List<Gift> pendingGifts) => OnGiftsReceived(pendingGifts);
            GiftController.OnGiftAccepted += (Gift gift) => OnGiftAccepted(gift);
            GiftController.OnGiftRejected += (Gift gift) => OnGiftRejected(gift);

            var settings = ProjectSettings.GetInstance();
            DownloadController = this.GetOrAddComponent<DownloadController>();
            // Download limits come from the project's game settings.
            DownloadController.MaxActiveDownloads = settings.GameSettings.MaxActiveDownloads;
            DownloadController.PurgeRate = settings.GameSettings.PurgeRate;
            DownloadController.MemCacheSize = settings.GameSettings.MemCacheSize;

            // Removing before adding keeps a single subscription if this code runs again.
            HTTPClient.Instance.OnConnectionChanged -= NotifyConnectionChanged;
            HTTPClient.Instance.OnConnectionChanged += NotifyConnectionChanged;

            // The connection is created after the HTTP client subscription and is then wired to
            // its callbacks.
            Connection = new TalsavikConnection();
            Connection.SetupCallbacks();

            if (GameClient.Instance.FeaturesFriends())
                FriendListManager.Instance.Init();

            // Reports the startup scene as a completed travel with an empty previous scene.
            // CurrentScene must already be set, because its name is read directly.
            NotifyTravelComplete(string.Empty, CurrentScene.name);
        }

        /// <summary>
        /// Runs the registered update handlers each frame.
        /// </summary>
        void Update(){
            // Handler lists are rebuilt from their sets only when a registration has changed them.
            // Per-frame work is therefore just iterating a prepared list, and changes made during
            // a frame take effect on the next one.
            if (Application.isPlaying)
            {
                if (refreshUpdateHandlersList)
                {
                    refreshUpdateHandlersList = false;
                    // Drops any null entry the set may hold before the set is copied into a list.
                    updateHandlers.Remove(null);
                    // Sorting happens only if some registration asked for it since the last
                    // rebuild; otherwise the list keeps the set's enumeration order.
                    updateHandlersList = (sortUpdateHandlersList ? SortUpdateHandlers(updateHandlers.ToList()) : updateHandlers.ToList());
                    sortUpdateHandlersList = false;
                }

                if (refreshUpdateHandlersPriorityList)
                {
                    refreshUpdateHandlersPriorityList = false;
                    updateHandlersPriority.Remove(null);
                    updateHandlersPriorityList = (sortUpdateHandlersPriorityList ? SortUpdateHandlers(updateHandlersPriority.ToList()) : updateHandlersPriority.ToList());
                    sortUpdateHandlersPriorityList = false;
                }

                // Priority handlers run before regular ones.
                HandleUpdates(updateHandlersPriorityList, updateHandlersList, false);
            }
        }

        /// <summary>
        /// Mirrors Update for the late sets, then advances action nodes after all late handlers
        /// have run.
        /// </summary>
        void LateUpdate()
        {
            if (Application.isPlaying )
            {
                if (refreshLateUpdateHandlersList)
                {
                    refreshLateUpdateHandlersList = false;
                    lateUpdateHandlers.Remove(null);
                    lateUpdateHandlersList = (sortLateUpdateHandlersList ? SortUpdateHandlers(lateUpdateHandlers.ToList()) : lateUpdateHandlers.ToList());
                    sortLateUpdateHandlersList = false;
                }

                if (refreshLateUpdateHandlersPriorityList)
                {
                    refreshLateUpdateHandlersPriorityList = false;
                    lateUpdateHandlersPriority.Remove(null);
                    lateUpdateHandlersPriorityList = (sortLateUpdateHandlersPriorityList ? SortUpdateHandlers(lateUpdateHandlersPriority.ToList()) : lateUpdateHandlersPriority.ToList());
                    sortLateUpdateHandlersPriorityList = false;
                }

                HandleUpdates(lateUpdateHandlersPriorityList, lateUpdateHandlersList, true);
                UpdateActions();
            }
        }

        /// <summary>
        /// Runs the whole priority list before the regular list, passing late through so each
        /// handler gets HandleUpdate or HandleLateUpdate.
        /// </summary>
        void HandleUpdates(List<IUpdateHandler> prioHandlers, List<IUpdateHandler> handlers, bool late)
        {
            ProcessUpdateHandlers(prioHandlers, late);
            ProcessUpdateHandlers(handlers, late);
        }

        /// <summary>
        /// Orders handlers by descending GetUpdateOrder because it compares b to a: handlers with
        /// orders 5, 1 and 3 sort to 5, 3, 1.
        /// </summary>
        public class UpdateHandlerSorter : IComparer<IUpdateHandler>
        {
            public int Compare(IUpdateHandler a, IUpdateHandler b)
            {
                return b.GetUpdateOrder().CompareTo(a.GetUpdateOrder());
            }
        }

        /// <summary>
        /// One shared comparer, so no comparer is allocated on each rebuild.
        /// </summary>
        public static UpdateHandlerSorter updateHandlerSorter = new UpdateHandlerSorter();
        /// <summary>
        /// Sorts in place and returns the same list so it fits inside the rebuild expressions.
        /// </summary>
        static List<IUpdateHandler> SortUpdateHandlers(List<IUpdateHandler> handlers)
        {
            handlers.Sort(updateHandlerSorter);
            return handlers;
        }
        
        /// <summary>
        /// Each combination of timing and priority has a set for membership, the list that is
        /// actually iterated, and two flags asking the next frame to rebuild and optionally sort
        /// that list. The set rejects duplicates, so registering a handler twice has no effect.
        /// </summary>
        HashSet<IUpdateHandler> updateHandlers = new HashSet<IUpdateHandler>();
        List<IUpdateHandler> updateHandlersList = new List<IUpdateHandler>();
        bool refreshUpdateHandlersList = false;
        bool sortUpdateHandlersList = false;

        HashSet<IUpdateHandler> updateHandlersPriority = new HashSet<IUpdateHandler>();
        List<IUpdateHandler> updateHandlersPriorityList = new List<IUpdateHandler>();
        bool refreshUpdateHandlersPriorityList = false;
        bool sortUpdateHandlersPriorityList = false;

        /// <summary>
        /// Late sets feed LateUpdate. A handler can be in both the late and the non-late groups,
        /// but within each timing it is in only one of the priority or regular sets.
        /// </summary>
        HashSet<IUpdateHandler> lateUpdateHandlers = new HashSet<IUpdateHandler>();
        List<IUpdateHandler> lateUpdateHandlersList = new List<IUpdateHandler>();
        bool refreshLateUpdateHandlersList = false;
        bool sortLateUpdateHandlersList = false;

        HashSet<IUpdateHandler> lateUpdateHandlersPriority = new HashSet<IUpdateHandler>();
        List<IUpdateHandler> lateUpdateHandlersPriorityList = new List<IUpdateHandler>();
        bool refreshLateUpdateHandlersPriorityList = false;
        bool sortLateUpdateHandlersPriorityList = false;


        /// <summary>
        /// Each handler gets its own try, so a throw from one does not stop the rest of the frame.
        /// After a throw, the handler is removed from all sets only if it is null or a Component
        /// whose game object is no longer valid; a live handler stays and is called again next
        /// frame.
        /// </summary>
        static void ProcessUpdateHandlers(List<IUpdateHandler> handlers, bool late)
        {
            // note: no foreach here for performance reasons.
            for (int i = 0; i < handlers.Count; i++)
            {
                try
                {
                    // CanUpdate lets a handler skip frames without leaving the list.
                    if (handlers[i] != null && handlers[i].CanUpdate())
                    {
                        try
                        {
                            if(late)
                                handlers[i].HandleLateUpdate();
                            else
                                handlers[i].HandleUpdate();
                        }
                        finally
                        {}
                    }
                }
                catch(Exception e)
                {
                    PSLog.W(CommonLogCategories.Core,true)(PSLog.Format("UpdateHandler broken: Error: {0}", e));

                    try
                    {
                        PSLog.W(CommonLogCategories.Core,true)(PSLog.Format("Checking if handler is alife {0}", handlers[i]));
                        // These throws jump to the catch below, which is the only path that
                        // unregisters the handler.
                        if(handlers[i] == null)
                                throw new Exception("handler is null");

                        if(handlers[i] is Component && (handlers[i] as Component).ValidGameObject() == false)
                            throw new Exception("handler has invalid game object");
                    }
                    catch(Exception x)
                    {
                        PSLog.W(CommonLogCategories.Core,true)(PSLog.Format("Dead man tell no tales, removing handler. Reason: {0}", x));
                        // Unregistering changes only the sets and refresh flags, not the list
                        // being iterated, so the loop index stays valid and the removal shows on
                        // the next frame.
                        if(handlers[i] != null)
                            UnregisterUpdateCallback(handlers[i]);
                    }
                    // The original exception is reported whether or not the handler was removed.
                    Debug.LogException(e);
                }
            }
        }
        
        /// <summary>
        /// Registers a PS handler to have update called uniformly and in order of registration. Do not nest with other 
        /// overrides that check for the interface, thus calling update twice.
        /// </summary>
        /// <param name="handler">The handler you would like called every game loop.</param>
        /// <param name="late">If true, will be called in LateUpdate.</param>
        /// <param name="sort">If true, the handler list is sorted by update order when it is next refreshed.</param>
        public static void RegisterUpdateCallbackPriotity(IUpdateHandler handler, bool late = false, bool sort = false)
        {
            // Passing priority true moves the handler into the priority set for the chosen timing
            // and out of that timing's regular set.
            RegisterUpdateCallbackInternal(handler, late, true, sort);
        }

        public static void RegisterUpdateCallback(IUpdateHandler handler, bool late = false, bool sort = false)
        {
            // Puts the handler in the regular set for the chosen timing and removes it from that
            // timing's priority set if it is there.
            RegisterUpdateCallbackInternal(handler, late, false, sort);
        }
        
        /// <summary>
        /// Does nothing outside play mode or when no instance exists, so registrations made at edit
        /// time are dropped.
        /// </summary>
        static void RegisterUpdateCallbackInternal(IUpdateHandler handler, bool late, bool priority, bool sort)
        {
            var controller = Application.isPlaying ? GameController.Instance : null;
            if(controller)
            {
                if (late)
                {
                    var regularHandlerChange = false;
                    var priorityHandlerChange = false;
                    // Add and Remove report whether the set changed, and only a change asks for a
                    // rebuild.
                    if (priority)
                    {
                        priorityHandlerChange = controller.lateUpdateHandlersPriority.Add(handler);
                        regularHandlerChange = controller.lateUpdateHandlers.Remove(handler);
                    }
                    else
                    {
                        priorityHandlerChange = controller.lateUpdateHandlersPriority.Remove(handler);
                        regularHandlerChange = controller.lateUpdateHandlers.Add(handler);
                    }

                    // Set refresh flags 
                    controller.refreshLateUpdateHandlersPriorityList |= priorityHandlerChange;
                    // A sort request is recorded only when a rebuild is pending, and once set it
                    // stays until that rebuild. Re-registering a handler that is already in place
                    // changes no set, so its sort request is ignored unless another change is
                    // still pending.
                    controller.sortLateUpdateHandlersPriorityList |= (controller.refreshLateUpdateHandlersPriorityList ? sort : false);
                    controller.refreshLateUpdateHandlersList |= regularHandlerChange;
                    controller.sortLateUpdateHandlersList |= (controller.refreshLateUpdateHandlersList ? sort : false);
                }
                else
                {
                    var regularHandlerChange = false;
                    var priorityHandlerChange = false;
                    if (priority)
                    {
                        priorityHandlerChange = controller.updateHandlersPriority.Add(handler);
                        regularHandlerChange = controller.updateHandlers.Remove(handler);
                    }
                    else
                    {
                        priorityHandlerChange = controller.updateHandlersPriority.Remove(handler);
                        regularHandlerChange = controller.updateHandlers.Add(handler);
                    }

                    // Set refresh flags 
                    controller.refreshUpdateHandlersPriorityList |= priorityHandlerChange;
                    controller.sortUpdateHandlersPriorityList |= (controller.refreshUpdateHandlersPriorityList ? sort : false);
                    controller.refreshUpdateHandlersList |= regularHandlerChange;
                    controller.sortUpdateHandlersList |= (controller.refreshUpdateHandlersList ? sort : false);
                }
           }
        }

        /// <summary>
        /// Removes the handler from all four sets; each removal asks for a rebuild only if it found
        /// the handler.
        /// </summary>
        public static void UnregisterUpdateCallback(IUpdateHandler handler)
        {
            UnregisterUpdateCallback(handler, true);
            UnregisterUpdateCallback(handler, false);
        }

        /// <summary>
        /// Only sets the rebuild flags; the iterated lists drop the handler at the next Update or
        /// LateUpdate.
        /// </summary>
        public static void UnregisterUpdateCallback(IUpdateHandler handler, bool late)
        {
            var controller = Application.isPlaying ? GameController.Instance : null;
            if(controller)
            {
                if (late)
                {
                    controller.refreshLateUpdateHandlersPriorityList |= controller.lateUpdateHandlersPriority.Remove(handler);
                    controller.refreshLateUpdateHandlersList |= controller.lateUpdateHandlers.Remove(handler);
                }
                else
                {
                    controller.refreshUpdateHandlersPriorityList |= controller.updateHandlersPriority.Remove(handler);
                    controller.refreshUpdateHandlersList |= controller.updateHandlers.Remove(handler);
                }
            }
        }

        // called by network layer
        public virtual void NotifyConnectionChanged(bool isConnected)
        {
            if (!isConnected)
            {
                Connection.HintConnectionLost();
            }
        }

        /// <summary>
        /// Set on every login completion and cleared only by ConsumeInitialConnection; logout does
        /// not reset it.
        /// </summary>
        bool initialLoginFlag = false;
        /// <summary>
        /// The current scene is told first. Then, once the connection has no running job, its
        /// readiness decides whether the login or logout notification fires, each as the instance
        /// event followed by a global event. While a job is still running, neither fires.
        /// </summary>
        public virtual void OnConnectionJobChanged()
        {
            if (CurrentScene != null)
                CurrentScene.OnConnectionJobChanged();

            if (!Connection.HasRunningJob())
            {
                if (Connection.IsConnectionReady())
                {
                    PSLog.L(CommonLogCategories.Connection,true)(PSLog.Format("Firing GameController.OnLoginCompleted()"));
                    initialLoginFlag = true;
                    if(m_OnLoginCompleted != null)
                        m_OnLoginCompleted();
                    GlobalEventManager.TriggerEvent(new AppLoginEvent());
                }
                else
                {
                    PSLog.L(CommonLogCategories.Connection,true)(PSLog.Format("Firing GameController.OnLogoutCompleted()"));
                    if (m_OnLogoutCompleted != null)
                        m_OnLogoutCompleted();
                    GlobalEventManager.TriggerEvent(new AppLogoutEvent());
                }
            }
        }

        /// <summary>
        /// Works as a read-then-consume pair with ConsumeInitialConnection: once a caller clears
        /// the flag, later callers see false until another login completes.
        /// </summary>
        public bool IsInitialConnection()
        {
            return initialLoginFlag;
        }
        public void ConsumeInitialConnection()
        {
            initialLoginFlag = false;
        }

        /// <summary>
        /// Static delegate subscribers run before the global event is triggered;
        /// NotifyTravelComplete keeps the same order.
        /// </summary>
        public void NotifyTravelStart(string prevScene, string newScene)
        {
            if (m_OnTravelStart != null)
            m_OnTravelStart(prevScene, newScene);

            GlobalEventManager.TriggerEvent(new AppLifeCycleTravelStartedEvent(prevScene, newScene));
        }

        /// <summary>
        /// Only the global event is raised for this travel stage; there is no delegate for it, and
        /// the same holds for the new-scene-loaded and outro stages.
        /// </summary>
        public void NotifyTravelPreLoadScene(string prevScene, string newScene)
        {
            GlobalEventManager.TriggerEvent(new AppLifeCycleTravelPreLoadSceneEvent(prevScene, newScene));
        }

        public void NotifyTravelNewSceneLoaded(string prevScene, string newScene)
        {
            GlobalEventManager.TriggerEvent(new AppLifeCycleTravelNewSceneLoadedEvent(prevScene, newScene));
        }

        /// <summary>
        /// Preferences are saved with false after all listeners have run, so changes made in
        /// travel-complete handlers are included.
        /// </summary>
        public void NotifyTravelComplete(string prevScene, string newScene)
        {
            if (m_OnTravelComplete != null)
                m_OnTravelComplete(prevScene, newScene);

            GlobalEventManager.TriggerEvent(new AppLifeCycleTravelCompletedEvent(prevScene, newScene));
            Prefs.Save(false);
        }

        public void NotifyTravelOutroComplete(string prevScene, string newScene)
        {
            GlobalEventManager.TriggerEvent(new AppLifeCycleTravelOutroCompletedEvent(prevScene, newScene));
        }

        /// <summary>
        /// Preferences are saved only when the app pauses, not when it resumes; the pause event is
        /// raised in both cases.
        /// </summary>
        protected override void OnPause(bool pauseStatus)
        {
            base.OnPause(pauseStatus);
            if (pauseStatus)
            {
                Prefs.Save(false);
            }

            GlobalEventManager.TriggerEvent(new AppLifeCyclePauseEvent(pauseStatus));   
        }

		/// <summary>
		/// Saves with true before the base quit handling runs.
		/// </summary>
		protected override void OnAppQuit()
        {
            Prefs.Save(true);
            base.OnAppQuit();
		}

        /// <summary>
        /// The client is told before the current scene, and the scene call goes through Map on
        /// CurrentScene.
        /// </summary>
        protected virtual void OnGiftsReceived(List<Gift> pendingGifts)
        {
            PSLog.L(CommonLogCategories.Gifts,true)(PSLog.Format("OnGiftsReceived"));
            
            Client.OnGiftsReceived(pendingGifts);

            CurrentScene.Map((Scene currentScene) => 
            {
                currentScene.OnGiftsReceived(pendingGifts);
            });
        }

        /// <summary>
        /// Only logs here; because it is virtual, an override can act on the gift.
        /// </summary>
        protected virtual void OnGiftAccepted(Gift gift)
        {
            PSLog.L(CommonLogCategories.Gifts,true)(PSLog.Format("OnGiftAccepted"));
        }

        protected virtual void OnGiftRejected(Gift gift)
        {
            PSLog.L(CommonLogCategories.Gifts,true)(PSLog.Format("OnGiftRejected"));
        }

		/// <summary>
		/// Reads all three values from project settings and logs them; OnAwake calls it before
		/// locales and Facebook setup.
		/// </summary>
		public void SetupEnvironment()
        {
            Env = ProjectSettings.GetEnvironment();
            GameHost = ProjectSettings.GetGameHost();
            FacebookAppId = ProjectSettings.GetFacebookAppId();

            PSLog.L(CommonLogCategories.GameController,true)(PSLog.Format("Env:{0}, GameHost:{1}, FacebookAppId:{2}", Env, GameHost, FacebookAppId));
		}

        /// <summary>
        /// Disk caches are read before defaults are filled, and defaults only fill keys that are
        /// still missing, so cached values win over serialized defaults.
        /// </summary>
        void InitSavedGlobalProperties()
        {
            LoadGlobalProperties();
            LoadOtherProperties();
            InitDefaultGlobalProperties();
        }

        /// <summary>
        /// Asks the Facebook controller for app info with a null callback, so no result is handled
        /// here.
        /// </summary>
        void RequestFacebookAppInfo()
        {
            FBController.RequestFacebookAppInfo(null);
        }

        /// <summary>
        /// Both connection callbacks only forward to the VelteVio controller instance.
        /// </summary>
        public void OnConnection()
        {
            VelteVioController.Instance.OnConnection();
        }

        public void OnConnectionLost()
        {
            VelteVioController.Instance.OnConnectionLost();
        }

        public static void AppExit()
        {
            Application.Quit();
        }
        /// <summary>
        /// The global table holds the merged main configuration; the other table maps a type name
        /// such as metro_properties to its own table. Each is replaced wholesale when read from
        /// disk and cleared when a server list arrives.
        /// </summary>
        private Hashtable loadedGlobalProperties = new Hashtable();
        private Hashtable loadedOtherProperties = new Hashtable();
        /// <summary>
        /// Rebuilds both property tables from a server list of entries that each have a code and a
        /// JSON-string value. The list is sorted by code, filtered for the current project, and
        /// each kept code is routed: global_properties merges into the globals, patch codes are
        /// collected, and anything else becomes an entry in the other table. Patches are then
        /// applied, services are started and the host routing table is rebuilt.
        /// </summary>
        public void OnReceivedGlobalProperties(ArrayList properties)
        {
            // Clearing drops whatever was loaded from disk or filled from defaults at startup, so
            // this list becomes the only source of both tables.
            if(loadedGlobalProperties == null)
                loadedGlobalProperties = new Hashtable();
            loadedGlobalProperties.Clear();
            
            if(loadedOtherProperties == null)
                loadedOtherProperties = new Hashtable();
            loadedOtherProperties.Clear();
            
            // Versioned patches are keyed by version number; SortedDictionary keeps them in
            // ascending order for ApplyGlobalPropertiesPatches.
            var jsonTestPatches = new List<string>();
            var jsonVersionPatchesGe = new SortedDictionary<int, string>();
            var jsonVersionPatchesEq = new SortedDictionary<int, string>();

            var myReverser = new myReverserClass();
            // Sorts the caller's list in place.
            properties.Sort(myReverser);
            var maxVerCodes = new Dictionary<string, int>();
            bool isOriginal = ProjectSettings.GetInstance().IsOriginal;
            string gameName = ProjectSettings.GetGameName();
            
            foreach( var property in properties )
            {
                //
                // Structure: [{"value":"{...}","code":"game_properties;global_properties"}] 
                //

                Hashtable prop = property as Hashtable;
                if(prop != null && prop.ContainsKey("code") && prop.ContainsKey("value") )
                {
                    var code = (string) prop["code"];
                    var codes = code.Split(';');

                    // for not original projects we need to load only specific props for clone - clone;
                    // for original project - only globals are loaded
                    if( isOriginal != (codes.Length == 1) || ( !isOriginal && !gameName.EqualsIgnoreCase( codes[0] )) )
                    {
                        PSLog.D( CommonLogCategories.GlobalProperties, true )(PSLog.Format("Invalid property for current clone setting, skipping: {0}", code));
                        continue;
                    }
                    PSLog.D(CommonLogCategories.GlobalProperties, true )(PSLog.Format("Loading property: {0}", code ));
                    
                    // Strips the game prefix so the routing below sees the same codes for clones:
                    // "mygame;global_properties" becomes "global_properties".
                    if(!isOriginal)
                        code = code.Substring(code.IndexOf(';') + 1);

                    var val = prop["value"];
                    
                    if( code == "global_properties" )
                    {
                        // Merges top-level keys only, so a later global_properties entry replaces
                        // a whole nested table under the same key rather than merging into it.
                        var hash = MiniJsonExtensions.hashtableFromJson((string) val);
				        foreach( DictionaryEntry item in hash )
                        {
                            loadedGlobalProperties[ item.Key ] = item.Value;
                        }
                    }
                    else if (code.StartsWith("global_properties_patch_test"))
                    {
                        jsonTestPatches.Add((string)val);
                    }
                    else if( code.StartsWith("global_properties_patch_ver_") )
                    {
                        // The placeholder supplies the fixed prefix length of 31 characters, which
                        // includes the ge_ or eq_ part: "global_properties_patch_ver_ge_15" yields
                        // the version "15".
                        int offset = "global_properties_patch_ver_XX_".Length;
                        string version = code.Substring(offset, code.Length - offset);
                        
                        int ver = 0;
                        if (int.TryParse(version, out ver))
                        {
                            // A repeated version overwrites the earlier patch in the same
                            // dictionary, so the one met later in the sorted list wins.
                            if(code.Contains("ver_ge_"))
                            {
                                jsonVersionPatchesGe[ver] = (string) val;
                            }
                            else if(code.Contains("ver_eq_"))
                            {
                                jsonVersionPatchesEq[ver] = (string) val;
                            }
                            else
                            {
                                PSLog.W(CommonLogCategories.GlobalProperties, true)(PSLog.Format("Unknown version patch format: {0}", code));
                            }
                        }
                        else
                        {
                            PSLog.W(CommonLogCategories.GlobalProperties, true)(PSLog.Format("Could not parse version number of global properties patch: {0}", code));
                        }
                        
                    }
                    else
                    {
                        try {
                            // Codes take the form type or type.version. "bundle_properties.3"
                            // gives type bundle_properties and version 3, while a code with no dot
                            // or with more than one dot gets version 0. A non-numeric version
                            // makes Convert throw, and the error is logged below.
                            var parts = code.Split('.');
                            
                            var type = parts[0];
                            var verCode = parts.Length == 2 ? Convert.ToInt32(parts[1]) : 0;
                            // Keeps, for each type, the highest version not above
                            // PropertiesVersionCode, whatever order the entries arrive in. With
                            // limit 2 and versions 3, 2 and 1: 3 is skipped, 2 is stored, and 1
                            // loses to 2.
                            if( !maxVerCodes.ContainsKey(type) || maxVerCodes[type] < verCode )
                            {
                                if( verCode <= BaseSettings<ProjectSettings>.GetInstance().GameSettings.PropertiesVersionCode )
                                {
                                    maxVerCodes[type] = verCode;
                                    var hash = MiniJsonExtensions.hashtableFromJson((string) val);
                                    var propHash = new Hashtable();
                                    foreach( DictionaryEntry item in hash )
                                    {
                                        propHash[ item.Key ] = item.Value;
                                    }
                                    // Stored under the bare type name, which getters pass as
                                    // property_name.
                                    loadedOtherProperties[ parts[0] ] = propHash;
                                }
                            }
                        }catch(Exception e){
                            PSLog.E(CommonLogCategories.GlobalProperties, true)(PSLog.Format("Invalid property: {0} with error {1}", code, e));
                            Debug.LogException(e);
                        }
                    }
                }
            }
            // Missing sections are logged, but processing continues with whatever arrived.
            if( loadedGlobalProperties.Count == 0 )
            {
                PSLog.E(CommonLogCategories.GlobalProperties, true)(PSLog.Format("No global properties downloaded! This ain't good!"));
            }
            if( !loadedOtherProperties.ContainsKey("metro_properties") )
            {
                PSLog.W(CommonLogCategories.GlobalProperties, true)(PSLog.Format("Metro properties missing."));
            }

            if( !loadedOtherProperties.ContainsKey("bundle_properties") )
            {
                PSLog.W(CommonLogCategories.GlobalProperties, true)(PSLog.Format("Bundle properties missing."));
            }
            
            // Apply server-side JSON patches
            ApplyGlobalPropertiesPatches(jsonTestPatches, jsonVersionPatchesGe, jsonVersionPatchesEq);
            // all necessary cfg is ready - now init other sevices with cfg
            InitGlobalServices();
                
            // The routing table is rebuilt only after the patches, so a patch can change host
            // routes.
            hostRoutingTable.Clear();
            // The empty default keeps the loop from getting null when the property is absent; a
            // value that is present but not a dictionary gives null and is skipped by the check
            // below.
            var hostRoutes = GetGlobalDict(HOST_ROUTES_PROP, new Hashtable());
            if (hostRoutes != null && hostRoutes.Count > 0)
            {
                foreach (DictionaryEntry item in hostRoutes)
                {
                    try
                    {
                        // Keys are lowercased to match GetRoutedHost. Two keys that differ only by
                        // case make Add throw; that is logged and the first route is kept.
                        hostRoutingTable.Add(item.Key.ToString().ToLowerInvariant(), item.Value.ToString());
                    }
                    catch (Exception e)
                    {
                        PSLog.W(CommonLogCategories.GlobalProperties, true)(PSLog.Format("Failed to add host route item: {0} -> {1}. Error: {2}", item.Key, item.Value, e));
                    }
                }
            }
        }
        
        /// <summary>
        /// Example with client version 15, greater-or-equal patches 10, 14 and 20, and an equals
        /// patch 15: patch 10 is applied, then 14 over it, 20 is skipped, and equals 15 is applied
        /// last over all of them.
        /// </summary>
        private void ApplyGlobalPropertiesPatches( List<string> jsonTestPatches, SortedDictionary<int, string> jsonVersionPatchesGe, SortedDictionary<int, string> jsonVersionPatchesEq )
        {
            int gameVersion = Client.GameVersion;
            
            // apply version-based patches
            // versioned patches are downloaded from server with code=global_properties_patch_ver_ge_N or
            // code=global_properties_patch_ver_eq_N, where N is the client game version.
            // Patch is set on server side as: [{"game.conf":{"game.custom.prop":"value"}}]
            
            // keys depicting the version requirement are sorted and consumed one by one starting from oldest.
            // what this means is the patches "accumulate" to produce effects for current client version
            
            // apply any required versioned property changes (ge = greater-equal)
            foreach( var verPatch in jsonVersionPatchesGe )
            {
                int ver = verPatch.Key;
                if( ver <= gameVersion )
                {
                    PSLog.L(CommonLogCategories.GlobalProperties, true )(PSLog.Format("applying global properties cumulative versioned patch:{0} ", ver ));
                    
                    // hashtableFromJson will return a copy of the json hashtable
                    JsonUtils.Patch(loadedGlobalProperties, MiniJsonExtensions.hashtableFromJson( verPatch.Value ) );
                }
                else
                {
                    PSLog.L(CommonLogCategories.GlobalProperties, true )(PSLog.Format("skipping global properties patch for newer version {0} (current={1})", ver, gameVersion));
                }
            }
            
            // apply version specific overrides (eq = equals)
            // this overrides any of the above, so i.e. if for version 15, version-specific patch was specified, it takes priority
            if( jsonVersionPatchesEq.ContainsKey( gameVersion ) )
            {
                PSLog.L(CommonLogCategories.GlobalProperties, true )(PSLog.Format("applying global properties specific versioned patch: {0}", gameVersion ));
                // now apply version-specific patch, overwriting base patch properties
                string patch = jsonVersionPatchesEq[gameVersion];
                JsonUtils.Patch(loadedGlobalProperties, MiniJsonExtensions.hashtableFromJson( patch ));
            }
        }
        
        /// <summary>
        /// Writes the globals as JSON over the file LoadGlobalProperties reads, replacing its
        /// previous contents.
        /// </summary>
        void SaveGlobalProperties()
        {
            var SOUR_PATH = Application.persistentDataPath + "/global_props.json" ;
            using (var w = new StreamWriter(SOUR_PATH, false)) {
                w.WriteLine(MiniJSON.jsonEncode (loadedGlobalProperties));
                w.Close();
            }
        }
        /// <summary>
        /// Writes the other table as JSON over the file LoadOtherProperties reads.
        /// </summary>
        void SaveOtherProperties()
        {
            var SOUR_PATH = Application.persistentDataPath + "/other_props.json" ;
            using (var w = new StreamWriter(SOUR_PATH, false)) {
                w.WriteLine(MiniJSON.jsonEncode (loadedOtherProperties));
            }
        }

        /// <summary>
        /// Public, so other code can read or reset it; InitGlobalServices returns early while it is
        /// true.
        /// </summary>
        public bool globalSerivicesStarted = false;

        /// <summary>
        /// Runs its body at most once while the flag stays set. VelteVio is told about the
        /// properties first, then the ad and store controllers are created and logger and Flurry
        /// settings are read from the globals, so it must run after the property tables are filled.
        /// </summary>
        public void InitGlobalServices()
        {
            if(globalSerivicesStarted)
                return;
            
            VelteVioController.Instance.OnReceivedGlobalProperties();

            PSLog.L(CommonLogCategories.Core,true)(PSLog.Format("Init Global Services for {0} [{1}]", ProjectSettings.GetPlatformLabel(), DateTime.Now));
            AdController.GetInstance();
            StoreController.GetInstance();
            // When the keys are absent, the defaults leave reporting on with 100 log lines.
            Logger.IsEnabled = GetGlobalFlag("game.reporter.enable", true);
            Logger.SetLogLines(GetGlobalInt("game.reporter.log_lines", 100));

            // The Flurry key is per platform: the platform label is spliced into the middle of the
            // tracking.flurry path.
            Flurry.FlurryAgent.InitFlurry(GetGlobalString("tracking.flurry." + ProjectSettings.GetPlatformLabel() + ".app_id"));

            // The flag is set before the download controller and analytics start, so an exception
            // from those does not make a later call repeat the services above.
            globalSerivicesStarted = true;

            // DownloadController is still null if this runs before OnStart.
            if (DownloadController != null)
            {
                DownloadController.Initialize(SceneManager.GetActiveScene().name);
            }

            TalsavikAnalytics.Instance.OnReceivedGlobalProperties();
        }

        /// <summary>
        /// When the cache file exists, its parsed contents replace the global table; otherwise the
        /// table from the field initializer stays.
        /// </summary>
        void LoadGlobalProperties()
        {
            var SOUR_PATH = Application.persistentDataPath + "/global_props.json" ;
            if(System.IO.File.Exists(SOUR_PATH))
            {
                using (var f = new StreamReader(SOUR_PATH)) 
                {
                    string text = f.ReadToEnd();
                    loadedGlobalProperties = MiniJsonExtensions.hashtableFromJson(text);
                }
            }
        }
        void LoadOtherProperties()
        {
            var SOUR_PATH = Application.persistentDataPath + "/other_props.json" ;
            if(System.IO.File.Exists(SOUR_PATH))
            {
                using (var f = new StreamReader(SOUR_PATH)) 
                {
                    string text = f.ReadToEnd();
                    loadedOtherProperties = MiniJsonExtensions.hashtableFromJson(text);
                }
            }
        }

        /// <summary>
        /// Serialized key and value pair: key is a dotted path in the getters' syntax, and val is
        /// stored as a string.
        /// </summary>
        [Serializable]
        public class GlobalPropertyEntry
        {
            public string key;
            public string val;
        }

        [Serializable]
        public class GlobalPropertyList
        {
            [SerializeField]
            public List<GlobalPropertyEntry> prop_list = new List<GlobalPropertyEntry>();
        }

        /// <summary>
        /// Serialized defaults that InitDefaultGlobalProperties uses at start to fill gaps in the
        /// globals.
        /// </summary>
        [SerializeField]
        public GlobalPropertyList defaultGlobalProperties = new GlobalPropertyList();

        /// <summary>
        /// Walks each default's dotted path through the globals, creating tables and arrays as
        /// needed, and writes the value only where none exists, so loaded values are never
        /// overwritten. A segment written as name$N addresses index N of an array under name,
        /// padded with nulls. For example, "game.list$2" with val "x" on an empty table creates
        /// game holding list [null, null, "x"].
        /// </summary>
        void InitDefaultGlobalProperties()
        {
            foreach( var entry in defaultGlobalProperties.prop_list )
            {
                var parts = entry.key.Split(new string[]{"."}, StringSplitOptions.RemoveEmptyEntries);
                Hashtable curr = loadedGlobalProperties;
                ArrayList currArray = null;
                int currArrayIndex = -1;
                for( int i = 0; i < parts.Length; ++i )
                {
                    var subparts = parts[i].Split(new string[]{"$"}, StringSplitOptions.RemoveEmptyEntries);
                    if( string.IsNullOrEmpty(subparts[0]) )
                        continue;
                    
                    var key = subparts[0];
                    int arrayIndex = -1;
                    if( subparts.Length <= 1 || !int.TryParse(subparts[1], out arrayIndex) )
                        arrayIndex = -1;
                    
                    // On the last segment the value is written; before it, the walk descends
                    // either into an array slot or into a nested table.
                    bool isFinal = (i == (parts.Length-1));
                    bool isArray = arrayIndex >= 0;
                    
                    Hashtable h = curr;
                    // After an array segment curr is null, so the next table comes from the
                    // remembered array slot, which is created if it is empty.
                    if( h == null && currArray != null )
                    {
                        if( currArray[currArrayIndex] == null )
                            currArray[currArrayIndex] = new Hashtable();
                        h = currArray[currArrayIndex] as Hashtable;
                    }
                    
                    if( isFinal && h != null )
                    {
                        if( isArray )
                        {
                            ArrayList arr;
                            if( !h.ContainsKey(key) )
                            {
                                arr = new ArrayList();
                                h[key] = arr;
                            }
                            else
                                arr = h[key] as ArrayList;
                            for( int j = arr.Count; j <= arrayIndex; ++j )
                                arr.Add(null);
                            // A slot that already holds a value is left alone.
                            if( arr[arrayIndex] == null )
                                arr[arrayIndex] = entry.val;
                        }
                        else
                        {
                            if( !h.ContainsKey(key) )
                                h[key] = entry.val;
                        }
                    }
                    else if( isArray )
                    {
                        // Remembers the array and index so the next segment can descend into that
                        // slot.
                        curr = null;
                        currArrayIndex = arrayIndex;
                        
                        if( !h.ContainsKey(key) )
                        {
                            currArray = new ArrayList();
                            h[key] = currArray;
                        }
                        else
                            currArray = h[key] as ArrayList;
                        // An existing value under the key that is not an array ends the walk, and
                        // this default is not applied.
                        if( currArray != null )
                        {
                            for( int j = currArray.Count; j <= arrayIndex; ++j )
                                currArray.Add(null);
                        }
                        else
                            break;
                    }
                    else
                    {
                        currArray = null;
                        currArrayIndex = -1;
                        
                        if( !h.ContainsKey(key) )
                        {
                            curr = new Hashtable();
                            h[key] = curr;
                        }
                        else
                            curr = h[key] as Hashtable;
                        // An existing value that is not a table likewise ends the walk for this
                        // default.
                        if( curr == null )
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Logs the whole global table as JSON; a live instance is required.
        /// </summary>
        public static void DumpGlobalProperties()
        {
            PSLog.L(CommonLogCategories.GlobalProperties, true)(PSLog.Format("Global properties dump: " + PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedGlobalProperties.toJson() ));
        }
        
        /// <summary>
        /// Resolves a dotted path from extra_properties if given, otherwise from the globals when
        /// property_name is null, otherwise from the other table named by property_name. Each
        /// segment is a key, optionally followed by $N to index an array, so "a.b$1" returns
        /// globals["a"]["b"][1]. A missing key, a step that is not a table, an out-of-range index
        /// or a stored null all give defaultValue.
        /// </summary>
        public static object GetGlobalProperty(string p_path, object defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            object curr = null;
            
            string[] path = p_path.Split(new string[]{"."}, StringSplitOptions.RemoveEmptyEntries);
            
            if( extra_properties != null )
                curr = extra_properties;
            else if( property_name == null )
                curr = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedGlobalProperties;
            else
                curr = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedOtherProperties.Get<Hashtable>(property_name, new Hashtable());
            
            for(int i = 0; i < path.Length && curr != null; ++i )
            {
                var subparts = path[i].Split(new string[]{"$"}, StringSplitOptions.RemoveEmptyEntries);
                var key = subparts[0];
                int arrayIndex = -1;
                if( subparts.Length <= 1 || !int.TryParse(subparts[1], out arrayIndex) )
                    arrayIndex = -1;
                
                var hash = curr as Hashtable;
                if( hash != null && hash.ContainsKey(key) )
                {
                    curr = hash[key];
                    if( arrayIndex >= 0 )
                    {
                        var arr = curr as ArrayList;
                        curr = arr == null || arrayIndex >= arr.Count ? null : arr[arrayIndex];
                    }
                }
                else
                    curr = null;
            }
            
            return curr ?? defaultValue;
        }
        /// <summary>
        /// A value that exists but is not a Hashtable yields null, not defaultValue; the catch only
        /// covers exceptions from the lookup.
        /// </summary>
        public static Hashtable GetGlobalDict(string p_path, Hashtable defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            try {
                return GetGlobalProperty(p_path, defaultValue, property_name, extra_properties) as Hashtable;
            } catch {
                return defaultValue;
            }
        }
        /// <summary>
        /// As with GetGlobalDict, a value that is present but not an ArrayList yields null.
        /// </summary>
        public static ArrayList GetGlobalArray(string p_path, ArrayList defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            try {
                return GetGlobalProperty(p_path, defaultValue, property_name, extra_properties) as ArrayList;
            } catch {
                return defaultValue;
            }
        }
        /// <summary>
        /// Whatever value is found, including a table, is turned into text by Convert.ToString.
        /// </summary>
        public static string GetGlobalString(string p_path, string defaultValue = "", string property_name = null, Hashtable extra_properties = null)
        {
            try {
                return Convert.ToString(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            } catch {
                return defaultValue;
            }
        }
        /// <summary>
        /// Convert accepts numbers and numeric strings such as "100", the form in which serialized
        /// defaults are stored; values it cannot convert throw, and defaultValue is returned.
        /// </summary>
        public static int GetGlobalInt(string p_path, int defaultValue = 0, string property_name = null, Hashtable extra_properties = null)
        {
            try {
                return Convert.ToInt32(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            } catch {
                return defaultValue;
            }
        }
        public static float GetGlobalFloat(string p_path, float defaultValue = 0, string property_name = null, Hashtable extra_properties = null)
        {
            try {
                return Convert.ToSingle(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            } catch {
                return defaultValue;
            }
        }
        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any case and numbers, where non-zero
        /// means true; other strings throw, and defaultValue is returned.
        /// </summary>
        public static bool GetGlobalFlag(string p_path, bool defaultValue = false, string property_name = null, Hashtable extra_properties = null)
        {
            try {
                return Convert.ToBoolean(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            } catch {
                return defaultValue;
            }
        }

        public static bool ExludeFromReview()
        {
            return false;
        }

        /// <summary>
        /// Filled from HOST_ROUTES_PROP at the end of OnReceivedGlobalProperties, with lowercased
        /// keys.
        /// </summary>
        Dictionary<string, string> hostRoutingTable = new Dictionary<string, string>();
        /// <summary>
        /// Returns the mapped host for a case-insensitive match, or the input unchanged when there
        /// is no instance or no route. With "api.host" mapped, "API.Host" returns the mapped value.
        /// </summary>
        public static string GetRoutedHost(string host)
        {
            var gc = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
            var key = host.ToLowerInvariant();
            if (gc != null && gc.hostRoutingTable != null && gc.hostRoutingTable.Count > 0 && gc.hostRoutingTable.ContainsKey(key))
            {
                return gc.hostRoutingTable[key];
            }

            return host;
        }

        #region  Actions
        /// <summary>
        /// Nodes whose actions UpdateActions advances on every LateUpdate.
        /// </summary>
        [HideInInspector]
        public List<Node> ActiveNodes = new List<Node>();

        /// <summary>
        /// Call the nodes delta time update...
        /// </summary>
        public void UpdateActions()
        {
            if (this.ActiveNodes != null && this.ActiveNodes.Count > 0)
            {
                // Unscaled time keeps actions running while Time.timeScale is zero.
                var deltaTime = Time.unscaledDeltaTime;


                // Null entries are pruned first, so the loop can call each node without a check.
                this.ActiveNodes.RemoveAll(l => (l == null));
                for (int i = 0; i < this.ActiveNodes.Count; i++)
                {
                    this.ActiveNodes[i].UpdateActions(deltaTime);
                }
            }
        }

        /// <summary>
        /// Adds each node only once; a second AddNode for the same node has no effect.
        /// </summary>
        public void AddNode(Node node)
        {
            if (this.ActiveNodes != null)
            {
                if (!this.ActiveNodes.Contains(node))
                {
                    this.ActiveNodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Returns true only if the node was present and removed.
        /// </summary>
        public bool RemoveNode(Node node)
        {
            return (this.ActiveNodes != null && this.ActiveNodes.Remove(node));
        }

        #endregion

        /// <summary>
        /// Orders property entries by code, case-insensitively and in descending order, because it
        /// compares y to x. Entries without a code compare as empty and end up last; it is used
        /// only to sort the server list in OnReceivedGlobalProperties.
        /// </summary>
        public class myReverserClass : IComparer  {    
            int IComparer.Compare( object x, object y )  {
                Hashtable a = x as Hashtable;
                Hashtable b = y as Hashtable;
                string code1 = !a.ContainsKey("code") ? string.Empty : (string)a["code"];
                string code2 = !b.ContainsKey("code") ? string.Empty : (string)b["code"];
                return( (new CaseInsensitiveComparer()).Compare( code2, code1 ));
            }
        }
    }
}
