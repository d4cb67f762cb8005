using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

using System;
using System.Linq;
using TaldaRio.Jobs;
using TaldaRio.Events;
using TaldaRio.UI.UITypes;
using TaldaRio.Analytics;
using TaldaRio.Model.Friend;
using TaldaRio.Tournaments;

using TaldaRio.Extensions;
using UnityEngine.SceneManagement;

namespace TaldaRio {
    /// <summary>
    /// Base newly created scenes
    /// </summary>
    public abstract class Scene : WidgetContainer {

        /// <summary>
        /// Callback to enable scenes to have possibly more tham one 'handled' theme
        /// </summary>
        /// <returns><c>true</c>, if theme requires async loading, <c>false</c> otherwise.</returns>
        /// <param name="gate">Gate.</param>
        public delegate bool OnHandleThemeDelegate(ref MultiGate gate); 

		public GameObject LoadingScreenTemplate;

		public GameObject NotifyIconTemplate;

		public bool IsLoadingPopupOpen;

		public static int Gifts { get; protected set; }

		//you can extend this enum as much as you want, it will be automagically recognized, but keep in mind it needs to be power of too
		[Flags]
		public enum SceneType {
			Login = 0x00000001,
			Lobby = 0x00000002,
			Game = 0x00000004,
			Entry = 0x00000009,
			Test = int.MinValue,
		}

		[Header("Scene Config")]
		[Tooltip("The scene name is used to identify a scene itself, if left empty it will be just the plain type of the scene")]
		public string SceneName;

		/// <summary>
		/// Always lowercase. An empty SceneName falls back to the type, so Lobby gives "lobby".
		/// </summary>
		public virtual string GetSceneName() { return !string.IsNullOrEmpty(SceneName) ? SceneName.ToLowerInvariant() : GetSceneType().ToString().ToLowerInvariant(); }

		/// <summary>
		/// Defines if this scene should override the Theme
		/// Currently only LoginScene and LobbyScene should have this priority
		/// </summary>
		public bool ShouldOverrideTheme = true;


		/// <summary>
		/// Set once the travel transition to this scene has finished.
		/// </summary>
		public bool IsSceneReady { get; protected set; }


		/// <summary>
		/// Serves to check if a scene is of a specific type.
		/// Can both for a singular type or a combination of types e.g. IsScene(SceneType.Login | SceneType.Lobby) checks if the scene is of type Login or Lobby
		/// </summary>
		/// <param name="scene">The type of scene</param>
		public bool IsScene(SceneType scene) {
			return Utils.IsEnumFlagPresent(GetSceneType(), scene);
		}
		public bool IsLogin { get { return IsScene(SceneType.Login); } }
		public bool IsLobby { get { return IsScene(SceneType.Lobby); } }
		public bool IsGame { get { return IsScene(SceneType.Game); } }
		public bool IsEntry { get { return IsScene(SceneType.Entry); } }

		public int TopMenuBaseSortingLayer;
		public int CornerMenuBaseSortlingLayer = 200;
		public int ChatBaseSortlingLayer = 300;

		public abstract Scene.SceneType GetSceneType();
		
		[HideInInspector]
		public List<UserVariables> PlayerList = new List<UserVariables>();

		/// <summary>
		/// This is double referenced in both Node and Scene because of the inheritance tree and ease to get the camera in the Node-derived classes.
		/// </summary>
		public Camera CurrentCamera { get; private set; }

		/// <summary>
		/// Enumerating the options for campaign zones.
		/// </summary>
		public enum CampaignZone : int {
			Login = 0,
			Lobby,
			Game,
			GameEnd,
			LastChance,
			GameEndWin,
			GameEndLose,
			GameEndLeave,
			NoCoins,
			NoCredits,
		}

		/// <summary>
		/// The 2D toolkit camera of the scene.
		/// </summary>
		public tk2dCamera MainCamera { get; private set; }
		protected List<tk2dCameraAnchor> sceneAnchors { get; private set; }
		protected List<Vector2> sceneAnchorOffsets { get; private set; }

		/// <summary>
		/// Needed by the scrolling system to disable scrolling in landscape
		/// </summary>
		/// <value>The aspect ratio.</value>
		public ScreenAspectRatio AspectRatio { get; private set; }

		private bool ClearListenersOnNextTick;

		protected bool updatePlayersOnNextTick;

		private tk2dTextMesh versionLabel;

		private CoroutineJobQueue InitialJobQueue;

		/// <summary>
		/// Registers the scene as current before anything else runs.
		/// </summary>
		protected override void OnAwake() {
			base.OnAwake();

			if (IsLobby)
				gameClient.ClearTalsavikIdCache();

			GameController.SetCurrentScene(GetComponent<Scene>());

			GlobalEventManager.AddListenerOnce<AppLifeCycleTravelStartedEvent> (NotifyTravelStart);
			GlobalEventManager.AddListenerOnce<AppLifeCycleTravelOutroCompletedEvent> (NotifyTravelOutroCompleted);
			
			// Both cameras are taken from the object named "GameCamera", and its position now is
			// the rest position that camera shakes restore.
			CurrentCamera = GameObject.Find("GameCamera").GetComponent<Camera>();
			MainCamera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
			initialCameraPos = MainCamera.transform.position;
            
			AspectRatio = ScreenUtils.GetAspectRatio(MainCamera.GetComponent<Camera>().aspect);

			tk2dTextMesh buildVersionLabel = this.GetChildLabel("BuildVersionLabel");
			buildVersionLabel.Map(label => { label.text = ProjectSettings.GetGameVersionLabel(); });

			PSLog.L(CommonLogCategories.Scene, true)(PSLog.Format("Base Scene OnAwake; AspectRatio: {0}, TK2DPlatform: {1}", () => new object[]{AspectRatio, ScreenUtils.CurrentScreenTk2dPlatform() }));

			// Starting at -1 makes the first worker run always differ, even when the sum is 0. So
			// OnNoticicationsUpdated fires at least once.
			NotificationsCount = -1;
			if (HasMenuMetroButton()) {
				var prefab = (GameObject)Instantiate(Redirector.LoadResource("Prefabs/Widgets/MenuMetroButton"));
				var lowerLeftAnchor = this.GetChildWidget<tk2dCameraAnchor>("Anchor (LowerLeft)");

				if (prefab != null && lowerLeftAnchor != null) {
					prefab.transform.parent = lowerLeftAnchor.transform;
					prefab.transform.localScale = lowerLeftAnchor.transform.localScale;
					prefab.transform.localPosition = Vector3.zero;
					prefab.IncSortingOrderRecursively(CornerMenuBaseSortlingLayer);
					MenuMetroButton = prefab.GetComponent<MenuMetroButton>();
					// Update for multiscenes
					MenuMetroButton.UpdateMinSortingOrder();
				}
			}


			// A template without a LoadingSreenManager is destroyed at once, leaving LoadingSreen
			// null.
			if (LoadingScreenTemplate)
			{
				GameObject loadingScreen = Instantiate(LoadingScreenTemplate) as GameObject;
				LoadingSreen = loadingScreen.GetComponent<LoadingSreenManager>();
				if (!LoadingSreen)
				{
					Utils.Destroy(loadingScreen);
				}
			}

			// The hook runs PostStart, which schedules the first notification count.
			OnPostStart += PostStart;

			CacheChatWidget();

		    PersistentSingleton<CampaignManager, ShowInHierarchy>.GetInstance();
		}

		private readonly List<IInputHandler> globalInputProcessors = new List<IInputHandler>();
		/// <summary>
		/// Gets the inputs processors we currently have registered
		/// </summary>
		/// <returns></returns>
		public List<IInputHandler> GetInputProcessors() { return globalInputProcessors; }
		/// <summary>
		/// Null and duplicates are ignored.
		/// </summary>
		public void RegisterInputProcessor(IInputHandler inputProcessor) {
			if (inputProcessor != null && !globalInputProcessors.Contains(inputProcessor))
				globalInputProcessors.Add(inputProcessor);
		}
		/// <summary>
		/// Returns false for null or a processor that was not registered.
		/// </summary>
		public bool UnregisterInputProcessor(IInputHandler inputProcessor) {
			return (inputProcessor != null && globalInputProcessors.Remove(inputProcessor));
		}


		public MenuMetroButton MenuMetroButton { get; private set; }

		public WidgetChat ChatWidget { get; protected set; }

		public LoadingSreenManager LoadingSreen { get; private set; }

		/// <summary>
		/// Checks for background music this method is preferred over CheckForBackground as it enables focused shouting when the theme is set
		/// This method should not be called before the respective thememanager is ready.
		/// </summary>
		protected virtual void CheckForBackgroundMusic() {
			// Two paths. When the theme does not override the music and a shouter exists, the
			// shouter plays a key chosen by scene type. Otherwise music comes from the theme, then
			// the scene settings, then the project settings.
			if (IsSceneReady) {
				// default settings
				if (!ThemeManager.ShouldThemeOverrideBackgroundMusic() && CurrentShouter != null) {
					// We need to stop previous background music from audio manager
					if (PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsBackgroundPlaying()) {
						PersistentSingleton<AudioManager, ReuseGameObject>.Instance.StopBackgroundMusic();
					}
					CurrentShouter.EnableMusic(true);
					// Game uses GameBackground, Entry uses LoginLobbyBackground, and every other
					// scene uses LobbyBackground.
					CurrentShouter.ShoutMusic((IsGame ? CommonShouterKeys.GameBackground : (IsEntry ? CommonShouterKeys.LoginLobbyBackground : CommonShouterKeys.LobbyBackground)));
				} else {
					// default settings
					ProjectSettings.SceneItemSettingsEntry sceneItemSettings;
					UnityEngine.SceneManagement.Scene scene = SceneManager.GetActiveScene();
					sceneItemSettings = ProjectSettings.GetSceneSettings(scene.name);
					// new Themes settings override
					float targetVolume;
					string musicPath;
					if (ThemeManager.ShouldThemeOverrideBackgroundMusic()) {
						if (CurrentShouter != null && CurrentShouter.IsMusicPlaying()) {
							PersistentSingleton<AudioManager, ReuseGameObject>.Instance.StopBackgroundMusic();
						}
						targetVolume = sceneItemSettings.DefaultBackgroundVolume;
						musicPath = Singleton<ThemeManager, SingletonNoFeatures>.Instance.CurrentBackgroundMusic;
					// scene config overrides base project config
					} else if (sceneItemSettings != null && !string.IsNullOrEmpty(sceneItemSettings.BackgroundMusic)) {
						targetVolume = sceneItemSettings.DefaultBackgroundVolume;
						musicPath = sceneItemSettings.BackgroundMusic;
					} else {
						var projectMusicSettings = BaseSettings<ProjectSettings>.GetInstance().MusicSettings;
						targetVolume = projectMusicSettings.DefaultBackgroundVolume;
						musicPath = IsGame ? projectMusicSettings.GameBackgroundMusicPath : projectMusicSettings.BackgroundMusicPath;
					}
					PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayBackgroundMusic(musicPath, targetVolume);
				}
			}
		}

		protected virtual string GetChatWidgetName() { return null; }

		private void CacheChatWidget() {
			// Cache widget
			var name = GetChatWidgetName();
			// A null or empty name means no chat; the base class returns null.
			ChatWidget = string.IsNullOrEmpty(name) ? null : this.GetChildWidget<WidgetChat>(name);
			if (ChatWidget == null) {
				PSLog.W(CommonLogCategories.Scene, true)(PSLog.Format("Current scene does not have a chat spawned, chat wont be supported"));
			}  else {
				ChatWidget.OnCheckValidMessage += OnCheckValidMessage;
			}
		}

		/// <summary>
		/// The message's locale may equal chatLocale ignoring case or start with it once
		/// lowercased. "es_AR" passes for "es".
		/// </summary>
		protected virtual bool OnCheckValidMessage(WidgetChat.LoggedChatMessage msg, string chatLocale) {
			var loc = msg.Locale;
			return loc.ToLower().StartsWith(chatLocale) || loc.EqualsIgnoreCase(chatLocale);
		}

		protected override void OnStart() {
			base.OnStart();

			// The scene becomes the only open container and the bottom of the back-button chain.
			Node.openWidgetContainers.Clear();
			Node.openWidgetContainers.Add(this);
			// The "popupNoAds" zone here is the one OnReceivedCurrencyPack checks, and both read
			// the same flag with default true.
			GlobalEventManager.AddListenerOnce<AdFinishedEvent>((AdFinishedEvent adFinishedEvent) => {
				if (adFinishedEvent.Success) {
					if (GameController.GetGlobalFlag("show_popup_no_ads", true)) {
						var packid = GameController.GetGlobalString("popup_no_ads_pack_id", "PACK-ITEMPACK-GENERIC-SP1");
						gameClient.RequestCurrencyPackByUId(packid, "popupNoAds");
					}
				}
			});
		}

		protected Int32 lastCampaignZoneFail = -1;

		List<AssetBundleManager.BundleConfig> loadedBundles = new List<AssetBundleManager.BundleConfig>();
		List<BundleDescriptor> loadedDescriptors = new List<BundleDescriptor>();
		
		/// <summary>
		/// Overriding to load scene specific required bundles on travel after the sfs server has sent it's confirmation.
		/// This call by default loads the CommonAudios
		/// </summary>
		protected virtual List<AssetBundleManager.BundleConfig> GetRequiredBundles() {
			var bundles = new List<AssetBundleManager.BundleConfig>();
			var commonAudios = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.InitialMasterBundle.GetBundlesFromCollection("CommonAudio");
			if (commonAudios != null && commonAudios.Count > 0) {
				bundles.AddRange(commonAudios);
			}
			return bundles;
		}

		/// <summary>
		/// Loads the asset bundles required by the scene and registers their shouter banks.
		/// </summary>
		protected virtual IEnumerator OnLoadRequiredAssetBundles() {
			// Without a master bundle nothing is loaded, and the job ends at once so the queue
			// moves on.
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.InitialMasterBundle != null) {
				var requiredBundles = GetRequiredBundles();

				if (requiredBundles != null && requiredBundles.Count > 0) {
					PSLog.L(CommonLogCategories.AssetBundles, true)(PSLog.Format("Loading required scene bundles"));

					// On success, the banks of the new bundles are registered with the shouter and
					// the bundles are recorded as this scene's.
					yield return StartCoroutine(AssetBundleManager.Instance.DownloadAssetBundles(requiredBundles, (success) => {
						if (success) {
							//unload current scene bundles before adding more to the collection
							loadedDescriptors.Clear();
														
							var newLoadedBanks = ShouterBankFromBundle<CommonShouterBankFromBundle>.CreateBanksFromBundleList(requiredBundles);
							
							//register new banks
							if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter != null) {
								foreach(var bank in newLoadedBanks) {
									PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.RegisterBank(bank);
									loadedDescriptors.Add(bank.Bundle.Bundle);
								}
							}
							loadedBundles.Clear();
							loadedBundles.AddRange(requiredBundles);
							//this is safe, we are not unloading the common ones because we have the reference count pattern
							AssetBundleManager.Instance.PendingUnloadBundles.RemoveAll(config => loadedBundles.Contains(config));
							PSLog.L(CommonLogCategories.AssetBundles, true)(PSLog.Format("Required scene bundles loaded"));
						} else {
							// On failure the remaining tasks are dropped, and
							// OnTravelCompleteTasksFinished(false) shows the reload dialog.
							StopTravelCompleteTasks();
						}
					}));
				}
			}
		}

		/// <summary>
		/// Wait until the theme manager has been initialized. These object behave the same as OnLoadRequiredAssetbundles with regard to the Traveler class
		/// </summary>
		private IEnumerator WaitForThemeManager() {
			while (!ThemeManager.Instance.IsReady) yield return null;
		}

		
		/// <summary>
		/// Notifies the traveltime start. NOTE: THIS WILL ONLY BE INVOKED WHEN THE SCENE IS NOT THE ACTIVE ONE.
		/// </summary>
		/// <param name="e">E.</param>
		public virtual void NotifyTravelStart(AppLifeCycleTravelStartedEvent e) {
			// Hides the mini game here; NotifyTravelOutroCompleted shows it again. Acquire and
			// Release stay paired across one travel.
			HideMiniGame();
			
			var mng = AssetBundleManager.Instance;

			if (mng) {
				// Hands this scene's bundles to the manager for unloading after the outro. They
				// are cleared here so a second travel start cannot queue them twice.
				mng.PendingUnloadBundles.AddRange(loadedBundles);
				loadedBundles.Clear();
			}
			
			PreTravelToScene();
		}

		/// <summary>
		/// Notifies the travel outro completion but the lock screen is not yet removed. NOTE: THIS WILL ONLY BE INVOKED WHEN THE SCENE IS NOT THE ACTIVE ONE.
		/// </summary>
		/// <param name="e">E.</param>
		public virtual void NotifyTravelOutroCompleted(AppLifeCycleTravelOutroCompletedEvent e) {
			ShowMiniGame();
			
			var mng = AssetBundleManager.Instance;

			if (mng) {
				// Everything still pending after the new scene claimed its bundles is unloaded,
				// then the list is emptied.
				foreach (var config in mng.PendingUnloadBundles) {
					mng.UnLoadAssetBundle(config, true);
				}
				mng.PendingUnloadBundles.Clear();
			}
			
		}

		/// <summary>
		/// Executes upon the finish of the travel completion. This method, query on whether the asset bundles loaded successfully or not (it
		/// Also shows error if fails to load)
		/// </summary>
		/// <param name="success">If set to <c>true</c> success.</param>
		protected virtual void OnTravelCompleteTasksFinished(Boolean success) {
			// The error dialog's action is ReloadScene, which travels to the active scene again.
			if (!success) {
				PSLog.E(CommonLogCategories.AssetBundles, true)(PSLog.Format("Failed to download required bundles for scene: {0}",
					() => new object[] { SceneManager.GetActiveScene().name }));
				ShowErrorDialog(ReloadScene, "PopupError.GenericTitle", "PopupGeneric.FailedToLoadRequiredContent");
			}
		}

		/// <summary>
		/// Plays the welcome music.
		/// </summary>
		/// <param name="initialLogin">If set to <c>true</c> initial login.</param>
		protected virtual void PlayWelcome(Boolean initialLogin) {}

		/// <summary>
		/// This method is alliased to the scenes traveler job queue.
		/// </summary>
		public virtual void TravelTransitionFinished() {
			// IsSceneReady must be set first: CheckForBackgroundMusic does nothing while it is
			// false.
			IsSceneReady = true;
			PlayWelcome(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.IsInitialConnection());
            CheckForBackgroundMusic();
		}


		/// <summary>
		/// Checks the background music again.
		/// </summary>
		public void RefreshBackgroundMusic() {
			CheckForBackgroundMusic();
		}

        /// <summary>
        /// The default order is bundles first, then the theme manager wait. Overrides that append
        /// jobs run after both.
        /// </summary>
        protected virtual List<IEnumerator> GetTravelCompleteTasks()
        {
            var jobQueue = new List<IEnumerator>();
            jobQueue.Add(OnLoadRequiredAssetBundles());
            jobQueue.Add(WaitForThemeManager());
			return jobQueue;
        }

        /// <summary>
        /// Keeps the last queued job, which clears the queue and calls onFinished. The remaining
        /// tasks and the success report are dropped. The failure report is queued ahead of that
        /// last job, so the travel still finishes.
        /// </summary>
        protected void StopTravelCompleteTasks()
        {
			if (InitialJobQueue != null) {
				var lastJob = (IEnumerator)null;
				var jobs = InitialJobQueue.Jobs;
				if (jobs.Length > 0) {
					lastJob = jobs[jobs.Length - 1];
				}

				InitialJobQueue.Stop();

				// With an empty queue nothing is re-queued, and onFinished is not called from
				// here.
				if (lastJob != null) {
					InitialJobQueue.EnqueueJob(CoroutineExt.Do(() => OnTravelCompleteTasksFinished(false)));
					InitialJobQueue.EnqueueJob(lastJob);
					InitialJobQueue.Start();
				}
			}
        }

		/// <summary>
		/// The job order is the travel tasks, then the success report, then cleanup and onFinished.
		/// A null or empty task list calls onFinished at once, on the same call.
		/// </summary>
		public virtual void StartTravelCompleteTasks(Action onFinished) {
			var jobQueue = GetTravelCompleteTasks();

			if (jobQueue != null && jobQueue.Count > 0)
			{
				InitialJobQueue = new CoroutineJobQueue(this);
				InitialJobQueue.Stop();
				InitialJobQueue.EnqueueJobs(jobQueue);
				InitialJobQueue.EnqueueJob(CoroutineExt.Do(() => OnTravelCompleteTasksFinished(true)));
				InitialJobQueue.EnqueueJob(CoroutineExt.Do(() => {
						// InitialJobQueue is nulled before onFinished, so a later
						// StopTravelCompleteTasks or OnDie finds nothing to stop.
						InitialJobQueue.Stop();
						InitialJobQueue = null;
						onFinished();
					}));
				InitialJobQueue.Start();
			}
			else {
				onFinished();
			}
		}

		protected virtual Boolean HasMenuMetroButton() { return true; }

		protected virtual void PostStart(Node scene) {
			UpdateNotifications();
		}
		
		public override int GetUpdateOrder() {
			//Make the scene update as last in the update loop
			return int.MaxValue - 1000;
		}
		
		protected override void OnUpdate() {
			base.OnUpdate();

			// However many UpdateNotifications calls happen in a frame, the counts are gathered at
			// most once per update.
			if (UpdateNotificationsOnNextTick)
				UpdateNotificationsWorker();

			if (ClearListenersOnNextTick) {
				ClearServerListeners();
			}

			CheckForBackButton();
		}


		/// <summary>
		/// The global back-button event always fires first. Then the open containers are offered
		/// the press from the newest down to the scene, stopping at the first that handles it.
		/// </summary>
		void CheckForBackButton() {
			if(Input.GetKeyDown(KeyCode.Escape)) {
				GlobalEventManager.TriggerEvent(new AppLifeCycleBackButtonEvent());

				//Inconsistent for loop we can't use reverse iterator because the order of the list might and might not change.
				for (int idxWidgetContainer = Node.openWidgetContainers.Count - 1; idxWidgetContainer >= 0; idxWidgetContainer--) {
					//since we could be messing with the amount of open widget containers there will be occasinos
					//where this check will prevent nasty stuff.
					if (idxWidgetContainer >= 0 && idxWidgetContainer < Node.openWidgetContainers.Count) {
						// A handler may close containers and shrink the list, which is why the
						// index is checked against the current count.
						if (Node.openWidgetContainers[idxWidgetContainer].OnBackButtonPressed()) {
							return;
						}
					}
				}
			}
		}

		public override Boolean OnBackButtonPressed() {
			Boolean handled = base.OnBackButtonPressed();

			// Unrolled chat is collapsed only when nothing above already used the press.
			if (!handled && ChatWidget != null && ChatWidget.IsChatUnrolled) {
				ChatWidget.RequestToggleFullChat();
				handled = true;
			}

			return handled;
		}

		/// <summary>
		/// This method adds the "Time" dimension for the UIAction event
		/// </summary>
		/// <param name="eventBuilder"></param>
		public void AddEventSceneTimeParameter(UIAnalyticsEventBuilder eventBuilder) {
			//the lobby time is only lobby
			if (IsLobby) {
				eventBuilder.SetUITime(UITime.LOBBY);
			}
			// for games we must check the game state
			else if (IsGame) {
				// Scenes of type Game must derive from BaseGameScene; otherwise gameScene is null
				// here.
				BaseGameScene gameScene = this as BaseGameScene;

				if (gameScene.IsGameStarted()) {
					eventBuilder.SetUITime(UITime.GAME_PLAYING);
				}
				else if (gameScene.IsGameEnded()) {
					eventBuilder.SetUITime(UITime.GAME_ENDED);
				}
				else {
					eventBuilder.SetUITime(UITime.GAME_WAITING);
				}
			}
		}

		public void AddEventSceneNameParameter(UIAnalyticsEventBuilder eventBuilder) {
			//the lobby time is only lobby
			if (IsLobby) {
				eventBuilder.SetWidgetName(UITime.LOBBY.ToString());
			}
			// for games we must check the game state
			else if (IsGame) {
				BaseGameScene gameScene = this as BaseGameScene;

				if (gameScene.IsGameStarted()) {
					eventBuilder.SetWidgetName(UITime.GAME_PLAYING.ToString());
				}
				else if (gameScene.IsGameEnded()) {
					eventBuilder.SetWidgetName(UITime.GAME_ENDED.ToString());
				}
				else {
					eventBuilder.SetWidgetName(UITime.GAME_WAITING.ToString());
				}
			}
			else if(IsEntry) {
				eventBuilder.SetWidgetName(UITime.ENTRY.ToString());
			} else if(IsLogin) {
				eventBuilder.SetWidgetName(UITime.LOGIN.ToString());
			}
			else {
				eventBuilder.SetWidgetName(UITime.NONE.ToString());
			}
		}

		#region Notifications

		public delegate int OnGatherUnreadCountDelegate();

		/// <summary>
		/// Each handler returns its unread count; the sum is the number of notifications.
		/// </summary>
		public event OnGatherUnreadCountDelegate OnGatherUnreadCount;

		public delegate void OnNoticicationsUpdatedDelegate(int newNotifications);

		/// <summary>
		/// Fires when the number of notifications has been changed.
		/// </summary>
		public event OnNoticicationsUpdatedDelegate OnNoticicationsUpdated;

		/// <summary>
		/// The number of notifications (can be notifications or unread messages or friends, it depends on the scene)
		/// </summary>
		public int NotificationsCount { get; private set; }

		/// <summary>
		/// Call it to say that the amount of notifications has changed or should be updated (if any).
		/// </summary>
		public void UpdateNotifications() {
			UpdateNotificationsOnNextTick = true;
		}

		bool UpdateNotificationsOnNextTick = false;
		void UpdateNotificationsWorker() {
			UpdateNotificationsOnNextTick = false;
			int newNotifications = 0;
			if (OnGatherUnreadCount != null) {
				// Each handler is invoked on its own so all counts are summed. Invoking the
				// multicast delegate directly would return only the last handler's value.
				foreach (Delegate d in OnGatherUnreadCount.GetInvocationList()) {
					OnGatherUnreadCountDelegate funcGatherUnreadCount = d as OnGatherUnreadCountDelegate;
					if (funcGatherUnreadCount != null) {
						newNotifications += funcGatherUnreadCount();
					}
				}
			}

			// Listeners are told only when the total changes.
			if (newNotifications != NotificationsCount) {
				NotificationsCount = newNotifications;

				if (OnNoticicationsUpdated != null)
					OnNoticicationsUpdated(NotificationsCount);
			}
		}
		#endregion

		/// <summary>
		/// Gets a value indicating whether this <see cref="TaldaRio.Scene"/> is paused.
		/// </summary>
		/// <value><c>true</c> if is paused; otherwise, <c>false</c>.</value>
		public bool IsPaused {get; private set;}

		/// <summary>
		/// Gets a value indicating whether the input is blocked by the CameraShake or FreezeCamera
		/// </summary>
		/// <value><c>true</c> if is input blocked; otherwise, <c>false</c>.</value>
		public bool IsInputBlocked {
			// Input counts as blocked while either the input mutex or the camera-freeze mutex is
			// closed.
			get { return !(SceneMutexes.BlockInputMutexStatic.IsOpen && SceneMutexes.CameraFreezeMutexStatic.IsOpen); }
		}

		/// <summary>
		/// Stops the travel job queue so no job runs on a destroyed scene. It also restores the
		/// camera and anchors and resets the static mutexes, which outlive this scene.
		/// </summary>
		protected override void OnDie() { 
			base.OnDie();

			if (InitialJobQueue != null) {
				InitialJobQueue.Stop();
			}

			if (ChatWidget != null) {
				ChatWidget.OnCheckValidMessage -= OnCheckValidMessage;
			}

            StopCameraShake();

		    if (SceneMutexes.CameraFreezeMutexStatic != null) {
		        SceneMutexes.CameraFreezeMutexStatic.Reset();
            }

		    if (SceneMutexes.BlockInputMutexStatic != null) {
		        SceneMutexes.BlockInputMutexStatic.Reset();
            }
		}

		public delegate bool OnReceivedDeleteCurrencyDelegate(String reason, Int64 amount);

		public event OnReceivedDeleteCurrencyDelegate OnReceivedDeleteCurrencyCallback;

		public event OnHandleThemeDelegate OnHandleTheme;

		protected virtual void OnApplicationPause(Boolean pauseStatus) {
			IsPaused = pauseStatus;
		}

		//To avoid inheritance problems, we are forcing it to exist
		public virtual void OnConnectionJobChanged() {}

		
		protected override void RegisterServerCommands(){
			base.RegisterServerCommands();

			PSLog.L(CommonLogCategories.Scene, true)(PSLog.Format("RegisterServerCommands Scene"));
			SubscribeToServerEvent(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
			SubscribeToServerEvent(SFSEvent.ROOM_JOIN, OnReceivedRoomJoin);
			SubscribeToServerEvent(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);

			SubscribeToServerEvent("UserVariablesInitialized", OnUserVariablesInitialized);
			SubscribeToServerEvent("lobby.listfriends", OnReceivedListFriends);

			SubscribeToServerEvent("friend.online", c => OnFriendUpdate(c, true));
			SubscribeToServerEvent("friend.offline", c => OnFriendUpdate(c, false));

			SubscribeToServerEvent ("lobby.levelUp", OnReceivedLevelUp);
			SubscribeToServerExtension ("lobby.payment", OnReceivedPayment);
			SubscribeToServerEvent ("lobby.userVariables", OnReceivedLobbyUserVariables);
			SubscribeToServerEvent ("playerStatus", OnReceivedPlayerStatus);

			SubscribeToServerEvent ("currency.packs", OnReceivedCurrencyPacks);
			SubscribeToServerEvent ("campaign.list", OnReceivedCampaignList);
			SubscribeToServerEvent ("lobby.og", OnReceivedLobbyOG);

			SubscribeToServerEvent ("lobby.achievement", OnReceivedAchievement);
			SubscribeToServerEvent ("lobby.achievedAchievements", OnReceivedAchievedAchievements);

			SubscribeToServerEvent("error", OnReceivedError);
			SubscribeToServerEvent("store.gifts", OnReceivedGifts);
			SubscribeToServerEvent(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
			SubscribeToServerEvent(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);	

			SubscribeToServerEvent ("lobby.profile", OnReceivedProfile);

			SubscribeToServerExtension ("store.itemsByEquipmentType", OnReceivedItemsByEquipmentType);
			SubscribeToServerExtension ("store.openInventory", OnReceivedOpenInventory);
			SubscribeToServerExtension ("store.inventory", OnReceivedInventory);

			SubscribeToServerEvent ("lobby.listUsers", OnReceivedLobbyUsers);
			SubscribeToServerExtension ("lobby.listRanges", OnReceivedListRanges);
			SubscribeToServerEvent ("lobby.deleteCurrency", OnReceivedDeleteCurrencyEvent);
			//Ranking
			SubscribeToServerEvent ("ranking.rankingstatus", OnReceivedRankingStatus);

		    SubscribeToServerExtension("currency.pack", OnReceivedCurrencyPack);
		}

		private void OnReceivedCurrencyPack(ISFSObject obj) {
		    if (GameController.GetGlobalFlag("show_popup_no_ads",true)) {
		        string zone = obj.GetString("zone", string.Empty);

                // A missing zone reads as empty and never matches.
                if (zone.Equals("popupNoAds")) {
                    ISFSObject pack = obj.GetObject("cp", null);
                    if (pack != null) {
                        OpenPopupUnique<PopupNoAds>(popup => popup.Init(pack));
                    }
                }
		    }
		}


		private void OnReceivedDeleteCurrencyEvent(ServerCommand command) {
			SFSObject parameters = (SFSObject)command.SmartFoxEvent.Params["params"];
			// Needs "valid" true and a non-empty reason. The amount defaults to 0.
			if (parameters != null && parameters.GetBool("valid", false)) {
				String reason = parameters.GetString ("reason", string.Empty);
				if (!String.IsNullOrEmpty (reason)) {
					if (parameters.GetBool ("valid", false)) {
						OnReceivedDeleteCurrency (reason, parameters.GetLong ("amount", 0L));
					}
				}
			}
		}

		/// <summary>
		/// Callbacks run in subscription order, and the first that returns true ends the chain.
		/// Returns false when there are none or none handles it.
		/// </summary>
		protected virtual Boolean OnReceivedDeleteCurrency(String reason, Int64 amount) {
			if (OnReceivedDeleteCurrencyCallback != null) {
				foreach (OnReceivedDeleteCurrencyDelegate callback in OnReceivedDeleteCurrencyCallback.GetInvocationList()) {
					if (callback (reason, amount)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Raises the received list ranges.
		/// </summary>
		/// <param name="obj">Object.</param>
		protected virtual void OnReceivedListRanges(ISFSObject obj) {
			gameClient.Player.UpdateRanges(
				SFSObjectWrapper<RangeInfo>.CreateFromArray(obj.GetArray("loyalty", new SFSArray())),
				SFSObjectWrapper<RangeInfo>.CreateFromArray(obj.GetArray("status", new SFSArray())));
		}

		protected virtual void OnReceivedInventory(ISFSObject obj) {
			gameClient.PlayerInventory = new Inventory (obj);
		}

		protected virtual void OnReceivedOpenInventory(ISFSObject obj) {
		}

		private List<Pair<string, Item>> powerUpItems;
		private bool waitingTooMuch;
		private MultiGate powerUpsGate;

		/// <summary>
		/// This method should be favored to acquire power up
		/// </summary>
		public void RequestPowerUpItems() {
			powerUpItems = new List<Pair<string, Item>>();
			// The gate needs two knocks, one per reply zone ("coins" and "exp"), before the
			// power-up popup opens with both item sets.
			powerUpsGate = new MultiGate(2,  () => {
				waitingTooMuch = false;
				CloseLoading("PopupLoadingPowerups");
				OpenPopup<PopupPowerUps>((p) => p.Init(powerUpItems));
			});
			gameClient.RequestItemsByEquipmentType("coinsmultiplicator", "coins");
			gameClient.RequestItemsByEquipmentType ("pointsmultiplicator", "exp");
			waitingTooMuch = true;
			// The loading popup appears only if both replies are still missing after 1 second.
			// When they arrive in 0.4 seconds, no loading popup is shown.
			CoroutineExt.WaitForSecondAndExec(this, 1f, (_) => {
				if (waitingTooMuch) {
					ShowLoading("PopupLoading.loading", "PopupLoadingPowerups", null, null, null, true);
				}
			});
		}

		protected virtual void OnReceivedItemsByEquipmentType(ISFSObject obj) {
			string zone = obj.GetString ("zone", string.Empty);
			// Only the two zones requested by RequestPowerUpItems are handled, so other requests
			// of this type never knock the gate.
			if (zone != "coins" && zone != "exp")
				return;

			var items = SFSObjectWrapper<Item>.CreateFromArray(obj.GetArray("items", new SFSArray()));
			List<Item> filteredItems = new List<Item> ();
			foreach (var item in items) {
				// Coin multipliers must have exactly one equipment type and a coin multiplier
				// benefit. Points multipliers only need exactly one type, and an item listing both
				// types is skipped.
				if (item.EquipmentTypes.Length == 1 && item.EquipmentTypes.Contains("coinsmultiplicator")) {
					if (item.Benefits != null && item.Benefits.Count > 0 && item.Benefits.Find (x => x.IsMultiplicatorCoins ()) != null) {
						filteredItems.Add (item);
						continue;
					}
				} else if(item.EquipmentTypes.Length == 1 && item.EquipmentTypes.Contains("pointsmultiplicator")) {					
					filteredItems.Add (item);
				}
			}

			foreach (var item in filteredItems) {
				powerUpItems.Add (new Pair<string, Item>(zone, item));
			}

			powerUpsGate.Map(g => g.Knock());
		}

        /// <summary>
		/// Called by the gameclient whenever a lobby pong is received with useful data
		/// </summary>
		/// <param name="games">The number of games currently running</param>
		/// <param name="players">The number of players connected</param>
		/// <param name="gifts">The number of gifts the player has</param>
		public virtual void OnReceivedLobbyPong (int games, int players, int gifts) {
			// The gift controller is checked on every pong, changed or not.
			if (gifts != Gifts)
				Gifts = gifts;

			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().GiftController.CheckForGifts(gifts);
		}

		/// <summary>
		/// Debug player list purposes
		/// </summary>
		public void DumpPlayerList() {
			Debug.Log("> Player List [" + PlayerList.Count + "]:\n\n");
			for(int i = 0; i < PlayerList.Count; i++) {
				Debug.Log("[" + i + "]:" + PlayerList[i].ToString());
			}
			Debug.Log("-----------------------------\n\n");
		}

		/// <summary>
		/// Internal functionality to register error records for later display
		/// </summary>
		/// <param name="errorMsg">A message built on frontend</param>
		/// <param name="errorCode">Builtin game error</param>
		/// <param name="logout">Special message, this forces the scene to disconnect and go back to login</param>
		public void SetFrontendError(string errorMsg, Int32 errorCode, Boolean logout = false, Boolean showNow = false) {
			// The error is kept in statics, so it survives a scene change until some scene shows
			// it. A later call overwrites an earlier one, and logout wins over showNow.
			PSLog.E(CommonLogCategories.Scene, true)(PSLog.Format("SetFrontendError: {0}", errorMsg));

			lastErrorCode = errorCode;
			lastErrorMsg = errorMsg;

			if (logout)
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin);
			else if(showNow)
				CheckForFrontendError();
		}

		protected static int lastErrorCode;
		protected static string lastErrorMsg;
		/// <summary>
		/// This is the default behaviour called by all scenes.
		/// Overriden method by LobbyScene and LoginScene to handle different popup ids
		/// </summary>
		/// <returns><c>true</c>, if available, <c>false</c> otherwise.</returns>
		protected bool CheckForFrontendError() {
			// Only a non-empty message counts as pending; a code alone shows nothing. Both are
			// cleared only when the popup callback runs.
			if (!String.IsNullOrEmpty(lastErrorMsg)) {
				PSLog.D(CommonLogCategories.Scene, true)(PSLog.Format("CheckForFrontendError: {0} [{1}]", lastErrorMsg, lastErrorCode));	
				CloseLoading(null);
				OpenPopup<PopupError>((p) => {
					p.SetText(lastErrorMsg);
					p.SetFeedback(PopupError.FeedbackType.Error);

					lastErrorMsg = string.Empty;
					lastErrorCode = 0;
				});
				return true;
			}
			return false;
		}
			

		protected virtual void OnAdminMessage(ServerCommand command) {
			var evt = command.SmartFoxEvent;
			String message = (String) evt.Params["message"];

			OpenPopup<PopupSystem>((p) => p.Init( message, PopupSystem.CustomType.SimpleMessage, null, false, null, true, null, false));
		}

		protected virtual void OnReceivedRoomJoin(ServerCommand command) {
			var evt = command.SmartFoxEvent;
			var room = (Sfs2X.Entities.Room) evt.Params["room"];

			if (room.IsGame)
				OnRoomJoin();
			else
				OnLobbyJoin();
		}
		
		protected virtual void OnRoomJoin() {
			if (gameClient.ChatSubscribed)
				gameClient.RequestUnsubscribeChat();			
		}
		
		protected virtual void OnLobbyJoin() {
			if (!gameClient.ChatSubscribed)
				gameClient.RequestSubscribeChat();
		}

		protected virtual void OnRoomJoinError(ServerCommand command) {
			PersistentSingleton<Traveler, ShowInHierarchy>.Instance.HideLoadingPopup();
		}

		protected virtual void OnReceivedPlayerStatus(ServerCommand command) {
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			PSLog.D(CommonLogCategories.Scene, true)(PSLog.Format("player status: ", () => new object[]{ parameters.GetDump(true) }));

			gameClient.CachedPlayerStatusCommand = command;
		}

		void OnReceivedListFriends(ServerCommand command) {			
			var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			var friends = parameters.GetSFSArray("f");

			// An empty friend list falls back to requesting lobby users, which
			// OnReceivedLobbyUsers adds as friends.
			if (friends.Count <= 0) {
				gameClient.RequestLobbyUsers ();
				return;
			}
			gameClient.Player.AddFriends (parameters);
        }

		public void OnReceivedNewListFriends(List<FriendExtract> friends) {
			PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestFriendRequestsCount();

			if (friends.Count <= 0) {
				PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.SetActiveFriendsLabel(true);
				return;
			}

			gameClient.Player.AddFriends (friends);

			if (gameClient.FriendsConnected == null) {
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}

			// An entry is set only when the friend has a server, is not the player, and has a
			// video game id different from gameClient.IdVideoGame.
			for (int i = 0; i < friends.Count; i++) {
				bool isOwner = (friends[i].Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId);
				bool sameGame = friends[i].VideoGame.Id != gameClient.IdVideoGame;

				if (friends [i].Server != null) {
					if (!isOwner)
						if (!sameGame)
							gameClient.FriendsConnected[friends[i].Relationship.Friend.Id] = true;
				}
			}

			// The label is hidden only when it is currently shown.
			PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.NoFriendsLabel.Map((obj) => {
				if (obj.IsActive()) {
					PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.SetActiveFriendsLabel(false);
				}
			});
		}

		/// <summary>
		/// Raises the friend online event.
		/// </summary>
		void OnFriendUpdate(ServerCommand command, bool online) {
			// Ignored when the friends feature is off. A missing id reads as -1 and is skipped
			// along with 0.
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends()) {
				SFSObject parameters = command.SmartFoxEvent.Params ["params"] as SFSObject;
				long id = parameters.GetLong ("idUser", -1);
				if (id > 0) {
					PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestFriendInfo (id, online);
				}
			}
		}

		/// <summary>
		/// Returns early for the player or a friend of another game. Otherwise it drops the
		/// connected entry and marks every matching friend offline.
		/// </summary>
		public void OnFriendOffline(FriendExtract friend) {
			bool isOwner = (friend.Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId);
			bool sameGame = friend.VideoGame.Id == gameClient.IdVideoGame;

			if (isOwner || !sameGame) {
				return;
			}

			long userId = friend.Relationship.Friend.Id;
			gameClient.FriendsConnected.Remove(userId);
			for (int i = 0; i < gameClient.Player.Friends.Count; i++) {
				Friend _friend = gameClient.Player.Friends[i];
				if (_friend.TalsavikId == userId) {
					_friend.Online = false;
				}
			}
		}

		public void OnReceivedNewFriend(FriendExtract friend) {
			bool isOwner = (friend.Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId);

			// Only friends with a server are handled, and nothing changes while the player's
			// friend list is empty.
			if (friend.Server == null || isOwner) {
				return;
			}

			if (gameClient.FriendsConnected == null) {
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}

			if (gameClient.Player.Friends.Count > 0) {
				gameClient.Player.UpdateFriend(friend);
				bool isConnected = (friend.Server != null);
				var frdInfoNested = friend.Relationship.Friend;
				long id = frdInfoNested.Id;
				// Falls back to the real name only when Nickname is null, not when it is empty.
				string nickname = frdInfoNested.Nickname ?? frdInfoNested.RealName;
				bool connectionToast = false;

				// A toast is raised only the first time an id enters FriendsConnected, so a friend
				// already connected gets no repeat toast.
				bool alreadyConnected = gameClient.FriendsConnected.ContainsKey(id);
				if (alreadyConnected == false) {
					gameClient.FriendsConnected.Add(id, isConnected);
					connectionToast = true;
				}
				else if (!isConnected) {
					if (alreadyConnected) {
						gameClient.FriendsConnected.Remove(id);
					}
				}

				if (isConnected) {
					if (connectionToast && gameClient.FeaturesFriendsConnectionToasts()) {
						FriendToastData customToastData = new FriendToastData(id,nickname,10f);
						PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData<FriendToastData>(customToastData);
					}
				}
			}
		}

		void OnReceivedUpdateFriends(ServerCommand command) {
			if (gameClient.FriendsConnected == null) {
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}

			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			if (gameClient.Player.Friends.Count > 0) {
				gameClient.Player.UpdateFriend(parameters);
				bool isConnected = parameters.GetBool("online", false);
				long id = parameters.GetLong("id", -1L);
				string nickname = parameters.GetUtfString("nickname");
				bool connectionToast = false;

				if (!gameClient.FriendsConnected.ContainsKey(id)) {
					gameClient.FriendsConnected.Add(id, isConnected);
					connectionToast = true;
				} else if(!isConnected) {
					if (gameClient.FriendsConnected.ContainsKey(id))
						gameClient.FriendsConnected.Remove(id);
				}

				if (isConnected) {
					if (connectionToast) {
						FriendToastData customToastData = new FriendToastData(id,nickname,10f);
						PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData<FriendToastData>(customToastData);
					}
				}
			}
		}


		void OnReceivedLobbyUsers(ServerCommand command) {
			var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			var users = parameters.GetSFSArray("ud");
			gameClient.Player.AddFriends(users);
		}

		protected virtual void OnReceivedLevelUp(ServerCommand command) {
			var evt = command.SmartFoxEvent;
			var parameters = (SFSObject) evt.Params["params"];

			paramsLevelUp = parameters;
			// Invoke finds the method by name, so renaming OpenPopupLevelUp breaks this without a
			// compile error. A second level-up within 2 seconds overwrites paramsLevelUp before
			// the first popup opens.
			Invoke("OpenPopupLevelUp", 2f);
		}

		protected virtual void OnReceivedPayment(ISFSObject obj) {
			
		}
		
		protected SFSObject paramsLevelUp;
		protected virtual void OpenPopupLevelUp() {
			// Closing first replaces an open level-up popup instead of stacking another.
			ClosePopup<PopupLevelUp>();
			OpenPopup<PopupLevelUp> ((p) => p.InitPopup(paramsLevelUp, gameClient.Player.Friends));
		}

		private void OnReceivedProfile(ServerCommand command) {
			var evt = command.SmartFoxEvent;
			var parameters = (SFSObject) evt.Params["params"];

			OpenPopupUnique<PopupUserProfile> ((p) => p.InitPopup(parameters));

		}

		protected virtual void OnReceivedCurrencyPacks(ServerCommand command) {			
			var evt = command.SmartFoxEvent;
			var parameters = evt.Params["params"] as SFSObject;
			// Responses carrying a "zone" belong to other requesters and are ignored here. Closing
			// first makes the store reinitialize with the new data.
			if (!parameters.ContainsKey("zone")) {
				ClosePopup<PopupStore>();
				OpenPopup<PopupStore>((p) => p.Init(parameters));
			}
		}

		private void OnUserVariablesInitialized(ServerCommand command) {
			gameClient.RequestLobbyListFriends();
			gameClient.RequestRanges();
			//Server Time
			gameClient.RequestTimeServer();
			//Campaign
			gameClient.RequestCampaignList();
		}

		protected virtual void OnReceivedLobbyUserVariables(ServerCommand command) {
		}

		protected virtual void OnReceivedLobbyOG(ServerCommand command){
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			
			PSLog.D(CommonLogCategories.Facebook, true)(PSLog.Format(": Received lobby.og : ", () => new object[]{ parameters.GetDump() }));
			
			if (!parameters.ContainsKey("method"))
				return;
			
			String method = parameters.GetUtfString("method");
			
			if (method == "POST" && parameters.ContainsKey("action") && parameters.ContainsKey("params")) {
				String action = parameters.GetUtfString("action");
				String[] inParams = parameters.GetUtfStringArray("params");
				Dictionary<string, string> parms = new Dictionary<string, string>(inParams.Length);
				// "params" is a flat key/value array. ["a","1","b","2"] becomes {a:"1", b:"2"}, so
				// it must hold an even number of entries. A repeated key keeps its last value.
				for (int i = 0; i < inParams.Length; i += 2) {
					parms[inParams.GetValue(i) as string] = inParams.GetValue(i + 1) as string;
				}

                // When the server sends no version, -1 is passed on.
                var version = parameters.GetFloat("graphApiVersion", -1f);

				FacebookSDK.FacebookController.PostOpenGraphStory(action, parms, version);
			}

		}

		protected virtual void OnReceivedAchievement(ServerCommand command) {
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData<AchievementSimple>(SFSObjectWrapper<AchievementSimple>.CreateOrNull(parameters));

			string type = parameters.GetUtfString("t");
			if (type == "A" && parameters.ContainsKey("fb")) {
				FacebookSDK.FacebookController.PostAchievement(parameters.GetUtfString("fb"));
			}
		}

		protected virtual void OnReceivedAchievedAchievements(ServerCommand command){

		}

		/// <summary>
		/// Use it always to handle the showingCampaign boolean value.
		/// </summary>
		protected void OpenCampaignPopup<T>(System.Action<T> onLoaded) where T : PopupCampaign {
			// The flag is set before opening and cleared only in the close callback. ShowCampaigns
			// waits on it, so every campaign popup must go through this method.
			showingCampaign = true;
			OpenPopup<T>((T p) => {
				onLoaded(p);
			} , (p) => {
				showingCampaign = false;
			});
		}

		/// <summary>
		/// Checks whether a campaign of the given zone can be shown now.
		/// </summary>
		/// <returns><c>true</c>, if campaign suits the zone, <c>false</c> otherwise.</returns>
		public Boolean CanShowCampaign(CampaignZone campaignZone) {
			return CanShowCampaign((int)campaignZone);
		}
		
		/// <summary>
		/// Only the first campaign of the zone in list order decides. It qualifies when its start
		/// is not after server time, its action "z" is 0 and it has at most one pack. A missing
		/// "ts" reads as 255 and matches no CampaignZone value.
		/// </summary>
		public Boolean CanShowCampaign(int campaignZone) {
			if (campaignList != null && campaignList.Count > 0) {
				for (int i = 0; i < campaignList.Count; i++) {
					ISFSObject campaign = campaignList[i];
					ISFSObject action = campaign.GetObject("a", null);
					byte ts = action.GetByte("ts", 255);
					if (ts == campaignZone) {
						byte z = action.GetByte("z", 255);
						long di = campaign.GetLong("di", 0L);
						ISFSArray packs = campaign.GetArray("pk", null);
						return di <= gameClient.ServerTime && z == 0 && (packs == null || packs.Size() <= 1);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Use getter only, handling is done through open & close campaign popup method.
		/// </summary>
		public bool IsShowingCampaign { get { return showingCampaign; } }

		/// <summary>
		/// Evaluates the campaign list and displays as appropriate
		/// </summary>
		public System.Collections.IEnumerator ShowCampaigns(CampaignZone campaignZone, Boolean forceOpen = false) {
			if(CampaignManager.GameFeaturesV2Campaigns){
				yield break;
			}
			yield return StartCoroutine(ShowCampaigns((int)campaignZone, forceOpen));
		}


		/// <summary>
		/// Shows the campaigns of a zone one after another. The zone is remembered until a campaign popup has been opened,
		/// so it can be evaluated again when a new campaign list arrives.
		/// </summary>
		/// <returns>The campaigns.</returns>
		public System.Collections.IEnumerator ShowCampaigns(int campaignZone, Boolean forceOpen = false) {
			// Both ShowCampaigns overloads exit at once when the V2 campaigns feature is on.
			if(CampaignManager.GameFeaturesV2Campaigns){
				yield break;
			}
			// Nothing is shown until no campaign popup is open, the server time is known (above 0)
			// and the store is initialized.
			while(showingCampaign || gameClient.ServerTime <= 0 || !StoreController.IsInitialized) {
				yield return null;
			}

			// The zone stays recorded as failed until a popup really opens, so
			// OnReceivedCampaignList can replay it when a new list arrives.
			lastCampaignZoneFail = campaignZone;
			
			if(campaignList != null && campaignList.Count > 0) {
				List<ISFSObject> zoneCampaignList = new List<ISFSObject>(campaignList.Count);
				// The loop walks backwards so RemoveAt does not shift entries it has not visited
				// yet. As a result zoneCampaignList holds the zone's campaigns in reverse list
				// order.
				for (int i = campaignList.Count - 1; i >= 0; i--) {
					var campaign = campaignList[i];
					var action = campaign.GetObject("a", null);
					byte acampaignZone = action.GetByte("ts", 255);
					if (acampaignZone == campaignZone) {
						zoneCampaignList.Add(campaign);//adding the campaign
						if (acampaignZone == 0) {
							// Zone 0 campaigns are taken out of the shared list, so each received
							// list shows them once. Campaigns of other zones stay and can be shown
							// again.
							campaignList.RemoveAt(i);//removing same campaign from the original list (permanent ones)
						}
					}
				}

				// Walking backwards again restores the "ord" order. List [A(ord 1), B(ord 2)]
				// becomes zone list [B, A], and the popups show A, then B.
				for (int i = zoneCampaignList.Count - 1; i >= 0; i--) {
					
					ISFSObject campaign = zoneCampaignList[i];
					ISFSObject action = campaign.GetObject("a", null);
					byte z = action.GetByte("z", 255);
					long dateInit = campaign.GetLong("di", 0L);
					ISFSArray packs = campaign.GetArray("pk", null);

					// Waits for any popup opened elsewhere to close before this campaign is
					// judged.
					while (showingCampaign)
						yield return null;

					if (dateInit <= gameClient.ServerTime) {

						if (z == 0) {
							if(packs != null && packs.Size() > 1) {								
								//more than 1 pack, should not show.
								PSLog.W(CommonLogCategories.Campaigns, true)(PSLog.Format("Received a campaign with more than 1 pack."));
							} else {
								//show the first popup that is valid.
								OpenCampaignPopup<PopupCampaignSingle>((p) => p.Init(campaign, gameClient.ServerTime, forceOpen));
							}
						}


						// OpenCampaignPopup sets showingCampaign before it returns, so checking it
						// right here tells whether a popup was actually opened. Only then is the
						// pending zone cleared.
						if (showingCampaign) {								
							lastCampaignZoneFail = -1;
						}
					}

					//ticking while the popup is open.
					while (showingCampaign)
						yield return null;
				}
			}
		}

		/// <summary>
		/// Raises the received campaign list event. The base version sorts the received list.
		/// </summary>
		/// <param name="command">Command.</param>
		protected virtual void OnReceivedCampaignList(ServerCommand command) {
			// Joins the three arrays. Each campaign gets the first action whose "c" ids contain
			// the campaign id, stored under "a". It gets every pack whose "ad" ids contain that
			// action's id, stored under "pk".
			var evt = command.SmartFoxEvent;
			var parameters = (SFSObject) evt.Params["params"];
			var campaigns = parameters.GetSFSArray("c"); 
			var allActions = parameters.GetSFSArray("a");
			var allPacks = parameters.GetSFSArray("pk");

			if (campaignList == null) {
				campaignList = new List<ISFSObject>();
			}
			
			// campaignList is static: every scene shares it, and each received list replaces its
			// whole content.
			campaignList.Clear();

			for (int camp = 0; camp < campaigns.Size() ; camp++){
				ISFSObject campaign = campaigns.GetObject(camp, null);
				int campaignAction = 0;
				for ( int act = 0; act < allActions.Size() ; act++){
					ISFSObject action = allActions.GetObject(act, null);
					foreach (var id in (action.GetIntArray("c", null) ?? new int[0])) {
						if (id == campaign.GetInt("id", -1)) {
							campaign.PutSFSObject("a", action);
							campaignAction = action.GetInt ("id", -1);
							break;
						}
					}
					// An action id of 0 cannot be told apart from "no match", so the search goes
					// on past it.
					if (campaignAction != 0)
						break;
				}
				SFSArray campaignPacks = new SFSArray ();
				for (int pack = 0 ; pack < allPacks.Size(); pack ++) {
					ISFSObject aPack = allPacks.GetObject(pack, null);
					foreach (var id in (aPack.GetIntArray("ad", null) ?? new int[0])) {
						if (id == campaignAction) {
							campaignPacks.AddSFSObject(aPack);
							break;
						}
					}
				}
				if (campaignPacks.Size () > 0) {
					campaign.PutSFSArray ("pk", campaignPacks);
				}
				campaignList.Add (campaign);
			}

			//order 
			campaignList.Sort((x, y) =>{
				int xi = x.ContainsKey("ord") ? x.GetInt("ord") : 99;
				int yi = y.ContainsKey("ord") ? y.GetInt("ord") : 99;
				return xi.CompareTo(yi);
			});


			// Replays the zone that found nothing to show. It runs on the GameController so the
			// coroutine is not tied to this scene object.
			if (lastCampaignZoneFail >= 0) {
				Scene scene = GameController.GetCurrentScene();
				if (scene != null) {
					PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().StartCoroutine(scene.ShowCampaigns(lastCampaignZoneFail));
				}
			}
				
		}

		protected virtual void OnReceivedGifts(ServerCommand command) {
			SFSObject parameters = (SFSObject) command.SmartFoxEvent.Params["params"];
			long time = parameters.GetLong("t", -1L);
			ISFSArray giftsRaw = parameters.GetArray("gifts", null) ?? new SFSArray(); // To avoid null-pointer exceptions
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().GiftController.HandlePendingGifts(time, SFSObjectWrapper<Gift>.CreateFromArray(giftsRaw));
		}

		public virtual void OnGiftsReceived(List<Gift> pendingGifts) {
			//called when the gifts are received by the gift controller, this is virtual for the base scene won't be
			// initializing the pending gifts list
		}

		public virtual void OnQuizzUpdated() {
			//called when we receive the updated quizz value, the lobby needs to do something to update the current object
		}

		protected virtual void OnReceivedError(ServerCommand command) {
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			int msgID = parameters.GetInt("idMessage");


			// For this id, a LastChance campaign replaces the error popup when one can be shown.
			// The locale key takes the id as suffix, so id 12 reads "PopupSystem.ErrorMessage.12".
			if (msgID == 27 && CanShowCampaign(CampaignZone.LastChance)) {
				StartCoroutine(ShowCampaigns(CampaignZone.LastChance));
			} else {
				OpenPopup<PopupSystem>((p) => p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.ErrorMessage." + msgID), msgID, null, false, null, true, null, false));
			}
			// The travel loading popup is hidden whichever branch ran.
			PersistentSingleton<Traveler, ShowInHierarchy>.Instance.HideLoadingPopup();
		}

		protected virtual void OnUserVariablesUpdate(ServerCommand command) {
			var evt = command.SmartFoxEvent;
			var user = (Sfs2X.Entities.SFSUser)evt.Params["user"];
			var changedVars = (ArrayList)evt.Params["changedVars"];

			if (user != null && changedVars != null) {
				foreach (string varName in changedVars) {
					UserVariable uservar = user.GetVariable(varName);

					if (uservar != null)
						OnUserChangedVariable(uservar, varName);
				}
			}
		}
		protected virtual void OnUserChangedVariable(UserVariable var, string varName) {}
		
		protected virtual void OnRoomVariablesUpdate(ServerCommand command) {
			var evt = command.SmartFoxEvent;
			var room = (Sfs2X.Entities.SFSRoom)evt.Params["room"];
			var changedVars = (ArrayList)evt.Params["changedVars"];
			
			if (room != null && changedVars != null) {
				foreach (string varName in changedVars) {
					RoomVariable roomVar = room.GetVariable(varName);
					
					if (roomVar != null)
						OnRoomChangedVariable(roomVar, varName);
				}
			}
		}
		protected virtual void OnRoomChangedVariable(RoomVariable var, string varName) {}
		
		/// <summary>
		/// Clears input processors, destroys every object tagged TransitionManager and records this
		/// scene's type as the previous one.
		/// </summary>
		public void PreTravelToScene() {
			ClearListenersOnNextTick = true;

			globalInputProcessors.Clear();

			var objects = GameObject.FindGameObjectsWithTag("TransitionManager");
			for(int i = objects.Length - 1; i >= 0; i--) {
				Utils.Destroy(objects[i]);
			}

			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType = GetSceneType();
		}

		/// <summary>
		/// TravelToScene goes through this overridable method so subclasses can intervene.
		/// </summary>
		public virtual void FinishTravelToScene(String sceneName, String loadingMessage = null, params object[] messageArgs) {
			Traveler.TravelToScene(Traveler.TravelConfig.Default(sceneName).SetMessage(loadingMessage, messageArgs));
		}

		public void TravelToScene(String sceneName, String loadingMessage = null, params object[] messageArgs) {
			FinishTravelToScene(sceneName, loadingMessage, messageArgs);
		}

		/// <summary>
		/// Without a controller or a current scene, it falls back to "EntryScene".
		/// </summary>
		public static void ReloadScene() {
			if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene != null) {
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.TravelToScene(SceneManager.GetActiveScene().name);
			} else {
				Traveler.TravelToScene(Traveler.TravelConfig.Default("EntryScene"));
			}
		}


		/// <summary>
		/// Returns true only for a Facebook login. Otherwise it replaces any open reminder with the
		/// same id, returns false, and hands the accept flag to onAccept.
		/// </summary>
		public bool CheckFacebookLoginOrError(string localKey = "PopupSystem.FacebookLoginReminder", System.Action<bool> onAccept = null) {
			//this version requests if the type is not facebook
			if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType != TalsavikConnection.LoginType.Facebook) {
				ClosePopup<PopupSystem>("FacebookLoginReminer");
				OpenPopup<PopupSystem>((p) => p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get(localKey),
					PopupSystem.CustomType.FacebookLoginReminer,
					null, false,
                    (accept, remember) => {
						if(onAccept != null) {
							onAccept(accept);
						}
					},
					true, null, false), null, "FacebookLoginReminer");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Raises the received campaign gran fast promo event, showing an error message if something went wrong and 
		/// fits the toast with the response message otherwise
		/// </summary>
		/// <param name="command">Command.</param>
		protected virtual void OnReceivedCampaignGrantFastPromo(ServerCommand command) {
			var evt = command.SmartFoxEvent;
			SFSObject parameters = null;
			// Any failure reading the response is logged with its params, and no toast is shown.
			try {
				parameters = (SFSObject)evt.Params["params"];
				var status = parameters.GetUtfString("status");
				ToastManager.FireInfoToast(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.PSPromoTitle"), Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupPSPromo.Status."+status));
			} catch(Exception e) {
				string paramStr = "No params";
				if(parameters != null) paramStr = parameters.GetDump();
				PSLog.E(CommonLogCategories.Campaigns, true)(PSLog.Format("Failed to read promo from server.\n Response: {0}\n Error: {1}", ()=>new object[]{paramStr, e.ToString()}));
			}
		}

		/// <summary>
		/// Requests the play now, the PlayNowParameters class contains an embedded class with most of the available parameters for play now
		/// but if you need a special case or feature for specific games(traditional games having joker and booster bank options
		/// binary games confidence and amount predictive machine games power level and amount, etc)
		/// </summary>
		public virtual void OnPlayNowRequest() {
			// A remembered choice in PlayerPrefs skips the play-now popup.
			if (gameClient.FeaturesLocalizedRooms() || gameClient.FeaturesGameModes()) {
				if (PlayerPrefs.HasKey("lobby.playnow.remember"))
					gameClient.RequestPlayNow(PlayerPrefs.GetString("lobby.playnow.remember"));
				else
					OpenPopup<PopupPlayNow>((p) => p.Init());
			} else
				gameClient.RequestPlayNow();
		}

		/// <summary>
		/// Raises the received ranking status event.
		/// </summary>
		/// <param name="command">Command.</param>
		private void OnReceivedRankingStatus(ServerCommand command) {
			var evt = command.SmartFoxEvent;
			var parameters = (SFSObject)evt.Params["params"];

			var rankings = parameters.GetSFSArray("rt");
			// A missing "rt" gives a neutral message. "nr" is read without a default, while "rw"
			// is optional.
			if (rankings == null) {
				ShowErrorMessage("There is not enough data to show the ranking", PopupError.FeedbackType.Neutral);
				return;
			}

			var nextRanking = parameters.GetLong("nr");
			var nextBenefitRaw = parameters.GetObject("rw", null);
			var nextBenefit = nextBenefitRaw == null ? null : new Benefit(nextBenefitRaw);

			OpenPopup<PopupRanking>((p) => p.Init(nextRanking, nextBenefit));
		}

		public void OpenInbox() {
			if (IsLobby || IsGame) {				
				ClosePopup<PriroVio.PopupInbox>();
				base.OpenPopup<PriroVio.PopupInbox>();
			}
		}

		public void RequestTournamentData() {
			HasTournamentNext = false;
			gameClient.RequestTournamentNext();
			gameClient.RequestTournamentInfo();
		}

		public Boolean HasTournamentNext;

		public void RequestTournamentNext() {
			// One-shot handler that unsubscribes on the first response. No popup opens when
			// "tournament" is missing or the info popup is already open.
			SubscribeToServerEvent("tournament.next", e => {
				UnsubscribeToServerEvent("tournament.next");


				var parameters = (SFSObject)e.SmartFoxEvent.Params["params"];

				Debug.LogError(parameters.GetDump());

				var tournamentRaw = parameters.GetSFSObject("tournament");
				if (tournamentRaw == null || IsPopupOpen<PopupTournamentInfo>()) {
					Debug.Log("RequestTournamentNext arrived but no tournament available or popup already open.");
					return;
				}
				var joined = parameters.GetBool("joined");
				var playing = parameters.GetBool("playing");
				var winner = parameters.GetBool("winner");
				var free = parameters.GetBool("free");
				var activeTournament = new Tournament(tournamentRaw);
				OpenPopup<PopupTournamentInfo>(popup => popup.Init(activeTournament, joined, playing, winner, free, GameClient.GetTournamentNextRound(activeTournament)));
				

			});
			gameClient.RequestTournamentNext();
		}

		#region Camera Helpers
		Vector3 initialCameraPos;
		Coroutine shakeCoroutine;
		
		/// <summary>
		/// StartCoroutine runs Shake up to its first yield before it returns, so the
		/// StopCameraShake inside Shake still sees the previous shakeCoroutine and stops that older
		/// shake. Only then is the new one stored here.
		/// </summary>
		public void PlayCameraShake(float duration=1f, float magnitude=2f) {
			shakeCoroutine = StartCoroutine(Shake(duration, magnitude));
		}
		
		public void StopCameraShake() {
			if (MainCamera != null) {
				MainCamera.transform.position = initialCameraPos;
				ResetSceneAnchorOffsets();
			}
			if (shakeCoroutine != null) {
				StopCoroutine(shakeCoroutine);
			}
		}
		
		float GetRandDamp(float baseDamp) {
			return UnityEngine.Random.Range(-1f, 1f) * baseDamp;
		}
		
		IEnumerator Shake (float duration=1f, float magnitude=2f) {
			StopCameraShake();
			CacheSceneAnchors();
			float elapsed = 0f;
			while (elapsed < duration) {
				// Unscaled time keeps the shake running and ending on schedule even when
				// Time.timeScale is 0.
				elapsed += Time.unscaledDeltaTime;
				// The damping keeps the full magnitude for the first 75% of the duration and then
				// falls linearly to zero. With duration 1 and magnitude 2: at 0.5s the clamp gives
				// 0 and the damp is 2; at 0.875s the clamp gives 0.5 and the damp is 1; at 1s the
				// damp is 0.
				float baseDamp = (1f - Mathf.Clamp(4f * (elapsed / duration) - 3f, 0f, 1f)) * magnitude;
				// Each axis gets its own random value in [-baseDamp, baseDamp].
				Vector2 offset = new Vector2(GetRandDamp(baseDamp), GetRandDamp(baseDamp));
				// The offset goes to Camera.main, but the rest position is restored on MainCamera
				// (GameCamera). Both must be the same camera for the shake to end where it
				// started.
				Camera.main.transform.position = initialCameraPos - (Vector3)offset;
				IncrementSceneAnchorOffsets(offset);
				yield return null;
			}
			// Restores the rest position captured in OnAwake, so the camera must not be moved on
			// purpose after Awake.
			MainCamera.transform.position = initialCameraPos;
			ResetSceneAnchorOffsets();
		}
		
		/// <summary>
		/// The offsets captured here are the rest values that ResetSceneAnchorOffsets and
		/// IncrementSceneAnchorOffsets index into. Both lists must stay the same length and order.
		/// </summary>
		protected virtual void CacheSceneAnchors() {
			sceneAnchors = this.GetAllChildrenWidgetRecursive<tk2dCameraAnchor>(gameObject);
			sceneAnchorOffsets = new List<Vector2>(sceneAnchors.Count);
			foreach (var anchor in sceneAnchors) {
				sceneAnchorOffsets.Add(anchor.AnchorOffsetPixels);
			}
		}
		
		protected virtual void ResetSceneAnchorOffsets() {
			if (sceneAnchorOffsets != null && sceneAnchors != null) {
				for (int idx = 0; idx < sceneAnchors.Count; idx++) {
					sceneAnchors[idx].AnchorOffsetPixels = sceneAnchorOffsets[idx];
				}
			}
		}
		
		protected virtual void IncrementSceneAnchorOffsets(Vector2 increment) {
			if (sceneAnchorOffsets != null && sceneAnchors != null) {
				for (int idx = 0; idx < sceneAnchors.Count; idx++) {
					sceneAnchors[idx].AnchorOffsetPixels = sceneAnchorOffsets[idx] + increment;
				}
			}
		}
		#endregion

		#region FreezeCam

		public static void FreezeCam() {
			if (SceneMutexes.CameraFreezeMutexStatic != null)
				SceneMutexes.CameraFreezeMutexStatic.Acquire();
		}

		public static void UnfreezeCamera() {
			if (SceneMutexes.CameraFreezeMutexStatic != null)
				SceneMutexes.CameraFreezeMutexStatic.Release();
		}

		/// <summary>
		/// With clear flags Nothing and an empty culling mask, the camera renders nothing and does
		/// not clear, so the last frame stays on screen. Call this before OnUnfreezeCamera, or it
		/// restores a zero mask.
		/// </summary>
		public void OnFreezeCamera() {

			if (Camera.main != null) {
				oldClearFlags = Camera.main.clearFlags;
				oldCullingMask = Camera.main.cullingMask;

				Camera.main.clearFlags = CameraClearFlags.Nothing;
				Camera.main.cullingMask = 0;
			}
		}

		public void OnUnfreezeCamera() {
			if (Camera.main != null) {
				Camera.main.cullingMask = oldCullingMask;
				Camera.main.clearFlags = oldClearFlags;
			}
		}


		#endregion
		protected Boolean showingCampaign;
		/// <summary>
		/// Static, so every scene reads and edits the same campaign list.
		/// </summary>
		protected static List<ISFSObject> campaignList;
		CameraClearFlags oldClearFlags;
		Int32 oldCullingMask;


		#region BlockInput


		public void BlockInputMutex() {
			SceneMutexes.BlockInputMutexStatic.Acquire();
		}
		
		public void UnblockInputMutex() {
			SceneMutexes.BlockInputMutexStatic.Release();
		}
		
		/// <summary>
		/// Every call pairs one Acquire with one Release that happens blockTime seconds later.
		/// </summary>
		public void BlockInput(float blockTime) {
			BlockInputMutex();
			StopCoroutine(BlockInpuCorutine(blockTime));
			StartCoroutine(BlockInpuCorutine(blockTime));
		}
		
		IEnumerator BlockInpuCorutine(float blockTime) {
			yield return new WaitForSeconds(blockTime);
			UnblockInputMutex();
		}
		
		#endregion

		/// <summary>
		/// The first handler that returns true ends the chain. The gate is passed by ref, so a
		/// handler may replace it.
		/// </summary>
		public virtual bool HandleTheme(ref MultiGate gate) {
			if (OnHandleTheme != null) {
				foreach (Delegate d in OnHandleTheme.GetInvocationList()) {
					OnHandleThemeDelegate handler = d as OnHandleThemeDelegate;
					if (handler != null) {
						if (handler(ref gate)) {
							return true;
						}
					}
				}
			}
			return false;
		}

		#region MiniGame

		/// <summary>
		/// Release shows the mini game and Acquire hides it. Both do nothing while the mutex is
		/// null.
		/// </summary>
		public static void ShowMiniGame() {
			if (SceneMutexes.MiniGameMutexStatic != null)
				SceneMutexes.MiniGameMutexStatic.Release();
		}
		public static void HideMiniGame() {
			if (SceneMutexes.MiniGameMutexStatic != null)
				SceneMutexes.MiniGameMutexStatic.Acquire();
		}

		#endregion

	}
}
