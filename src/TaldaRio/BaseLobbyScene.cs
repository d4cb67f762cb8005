/*
 * Runs the lobby scene: it shows player and game counters, reacts to lobby-side server events, and
 * moves the player into a game scene once a room is joined. Server events are wired in
 * RegisterServerCommands. Room invites and change-server events both read a host from the event
 * parameters, then either keep the current connection or migrate to that host. When travel
 * completes, a campaign waiter runs before the other completion tasks, then
 * TravelTransitionFinished shows throttled campaigns and runs PostDelayedStart. Every update
 * checks how long the player has been idle and may request an idle ad.
 */
using Facebook.Unity;
using TaldaRio.Extensions;
using TaldaRio.HTTP;
using TaldaRio.Parsing;
using TaldaRio.Tournaments;
using Sfs2X.Entities.Data;
using Sfs2X.Core;
using Sfs2X.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio {
	public class BaseLobbyScene : Scene {

		// Change these to assign a different game scene to travel to after joining a room
		public string GameSceneName             = "GameScene";
		public string TabletGameSceneName       = "GameScene";
		public string AspectRatio4x3GameSceneName = "GameScene";

		// Lobby variables
		private tk2dTextMesh labelNumPlayers;
		private tk2dTextMesh labelNumGames;

		// Idle ad time
		private float lastInteraction ;

		protected WidgetSpecialOffer specialOffer;

		#region Scene Events and Cycle
		public override Scene.SceneType GetSceneType() {
			return Scene.SceneType.Lobby;
		}

		protected override string GetChatWidgetName() {
			return "LobbyChat";
		}

		/// <summary>
		/// The counters start from the client's last cached values so they are not blank before the
		/// first lobby pong. They are written only when both labels exist.
		/// </summary>
		protected override void OnAwake() {
			base.OnAwake();
			lastInteraction = Time.time;

			labelNumPlayers = GetChildWidget<tk2dTextMesh>("LabelNumPlayers");
			labelNumGames = GetChildWidget<tk2dTextMesh>("LabelNumGames");
			if (labelNumPlayers != null && labelNumGames != null) {
				labelNumPlayers.text = gameClient.LastPLayers.ToString();
				labelNumGames.text = gameClient.LastGames.ToString();
			}
		}

		/// <summary>
		/// Waits up to 4 seconds of frame time for campaignList to arrive. If it is still null
		/// after that, an empty list is set so later campaign code always sees a non-null list; at
		/// 60 fps the wait lasts about 240 frames.
		/// </summary>
		protected virtual IEnumerator WaitForCampaigns() {		
			float timer = 0.0f;
			while (campaignList == null && timer < 4.0f) {
				yield return null;
				timer += Time.deltaTime;
			}
			if (campaignList == null && timer >= 4.0f) {
				campaignList = new List<ISFSObject>();
			}
		}

		override protected List<IEnumerator> GetTravelCompleteTasks() {
			List<IEnumerator> tasks = base.GetTravelCompleteTasks();
			// Adding first the campaign waiter always, since we need to show certain campaign types as first.
			tasks.Insert(0, WaitForCampaigns());
			return tasks;
		}

		/// <summary>
		/// The welcome shout plays only on the first login, not each time the player comes back to
		/// the lobby.
		/// </summary>
		protected override void PlayWelcome(bool initialLogin) {
			base.PlayWelcome(initialLogin);
			if (initialLogin && CurrentShouter != null) {
				CurrentShouter.Shout(CommonShouterKeys.Welcome);
			}
		}

		protected override void OnStart() {
			base.OnStart();

			ProjectSettings projectSettings = ProjectSettings.GetInstance();
			GameSceneName = projectSettings.SceneSettings.GameSceneName;
			TabletGameSceneName = projectSettings.SceneSettings.TabletGameSceneName;
			AspectRatio4x3GameSceneName = projectSettings.SceneSettings.AspectRatio4x3GameSceneName;

			OpenPopupWelcome();
			OpenPopupRateApp();

			// The friend match list is requested again, with arguments 0 and 20, only when the
			// previous scene was a game and the list already has entries.
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends()){
				if (Utils.IsEnumFlagPresent(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType, SceneType.Game) 
					&& PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.MatchList.Count() > 0){
						PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestMatchList(0, 20);
				}
			}
		}

		public override bool OnBackButtonPressed() {
			bool ret = base.OnBackButtonPressed ();
			if (!ret) {				
				// If no popup or base handler took the back press, the Android activity is sent to
				// the background instead of closing. Returning true marks the press as handled.
				AndroidJavaObject activity = (new AndroidJavaClass ("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject> ("currentActivity");
				activity.Call<bool> ("moveTaskToBack", true);
				ret = true;
			}
			return ret;
		}
		#endregion

		#region Server Commands

		protected override void RegisterServerCommands() {
			base.RegisterServerCommands();

			// Register server events
			SubscribeToServerEvent("lobby.window", OnReceivedLobbyWindow);
			SubscribeToServerEvent("campaign.grantFastPromo", OnReceivedCampaignGrantFastPromo);
			SubscribeToServerEvent("room.invite", OnReceivedRoomInvite);
			SubscribeToServerEvent("lobby.changeServer", OnReceivedLobbyChangeServer);
			SubscribeToServerEvent("tournament.next", OnReceivedTournamentNext);
			SubscribeToServerEvent("tournament.winTournament", OnReceivedTournamentWinTournament);
			SubscribeToServerEvent("tournament.winRound", OnReceivedTournamentWinRound);
			SubscribeToServerEvent("tournament.loseRound", OnReceivedTournamentLoseRound);
			SubscribeToServerExtension("store.itemsByEquipmentType", x => { });
		}

		/// <summary>
		/// Expects a type string under "t" and a string array under "x", and quietly ignores the
		/// event if either is missing or the array is empty. Only the first array entry is shown to
		/// the player; the type and the optional second entry are used only for the log.
		/// </summary>
		private void OnReceivedLobbyWindow(ServerCommand command) {
			BaseEvent evt = command.SmartFoxEvent;
			SFSObject ev_params = (SFSObject)evt.Params["params"];
			string type = ev_params.GetString("t", string.Empty);
			
			string[] opts_arr = ev_params.GetStringArray("x", null);
			
			if(string.IsNullOrEmpty(type) || opts_arr == null || opts_arr.Length < 1) return;
			
			string message = opts_arr[0];
			string value = opts_arr.Length > 1 ? opts_arr[1] : null;

			PSLog.L(CommonLogCategories.SmartFox)(PSLog.Format("Type {0} -  Msg {1} - Value {2}", type, message, value));

			OpenPopup<PopupSystem>((p) => {
				p.Init(message, PopupSystem.CustomType.SimpleMessage);
			});
		}

		/// <summary>
		/// Shows the challenge with the inviter, player count and coin stake (0 if absent). Accept
		/// only sends a positive response after making sure the client is on the invite's server;
		/// if there is no host or migration fails, the discard error is shown. Cancel and close
		/// both decline and show the same error.
		/// </summary>
		private void OnReceivedRoomInvite(ServerCommand command) {
			BaseEvent evt = command.SmartFoxEvent;
			SFSObject parameters = (SFSObject) evt.Params["params"];
			string inviter = parameters.GetUtfString("inviter");
			long coins = parameters.GetLong("coinsl", 0);
			int players = parameters.GetInt("players");

			OpenPopup<PopupGeneric>((p) => {
				p.Init(Locales.Instance.Get("PopupGeneric.ChallengeReceiveTitle"), Locales.Instance.Get("PopupGeneric.ChallengeReceiveDesc", inviter, players, coins), PopupGeneric.Type.TwoButtons, null, null);
				p.buttonAccept.OnTouched = (Button _) => {
					HostItem hostInfo = GetHostItemFromParameters(parameters);
					CheckOrChangeServer(hostInfo, ok => {
						if (ok) {
							gameClient.RequestInviteResponse(inviter, true);
						} else {
							OpenPopup<PopupError>((pp) => {
								pp.SetText(Locales.Instance.Get("PopupGeneric.ChallengeReceiveDiscard"));
								pp.SetFeedback(PopupError.FeedbackType.Error);
							});
						}
					});
				};
				p.buttonCancel.OnTouched = (Button _) => {
					gameClient.RequestInviteResponse(inviter, false);
					p.Close();
					OpenPopup<PopupError>((pp) => {
						pp.SetText(Locales.Instance.Get("PopupGeneric.ChallengeReceiveDiscard"));
						pp.SetFeedback(PopupError.FeedbackType.Error);
					});
				};
				p.buttonClose.OnTouched = (Button _) => {
					gameClient.RequestInviteResponse(inviter, false);
					p.Close();
					OpenPopup<PopupError>((pp) => {
						pp.SetText(Locales.Instance.Get("PopupGeneric.ChallengeReceiveDiscard"));
						pp.SetFeedback(PopupError.FeedbackType.Error);
					});
				};
			});
		}

		/// <summary>
		/// The host data may be nested under "server" or sit at the top level of the parameters.
		/// Returns null unless host, port and id are all present, which callers treat as no usable
		/// server. The room id also fills the localized room group label.
		/// </summary>
		private HostItem GetHostItemFromParameters(SFSObject parameters) {
			ISFSObject host = parameters.GetObject("server") ?? parameters;
			if(!host.ContainsKey("host")) { return null; }
			if(!host.ContainsKey("port")) { return null; }
			if(!host.ContainsKey("id")) { return null; }
			short roomId = host.GetShort("id", -1);
			string roomGroup = string.Format(Locales.Instance.GetRaw("Generic.Room"), roomId);
			return new HostItem(roomGroup, host.GetString("host", string.Empty), host.GetInt("port", -1), roomId);
		}

		/// <summary>
		/// Checks if connected HostItem is current or we need to change the server
		/// </summary>
		/// <param name="hostItem">This is the hostItem target to connect to</param>
		/// <param name="Callback">This callback is invoked after finish checking for changing HostItem</param>
		private void CheckOrChangeServer(HostItem hostItem, Action<bool> Callback) {
			// A missing host reports false. Staying on the current host calls back true at once;
			// otherwise the result comes later from MigrateHost.
			if (hostItem == null) {
				Callback.Invoke(false);
				return;
			}
			if(hostItem.IsCurrentHost()) {
				Callback.Invoke (true);
			} else {
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.MigrateHost(hostItem, Callback);
			}
		}

		private void OnReceivedLobbyChangeServer (ServerCommand command){
			BaseEvent evt = command.SmartFoxEvent;
			SFSObject parameters = (SFSObject) evt.Params["params"];
			HostItem hostInfo = GetHostItemFromParameters(parameters);
			if (hostInfo == null) {
				return;
			}
			// The login parameters are kept only while the migration runs and are cleared in the
			// callback whether or not it succeeded.
			BaseAuthentication.ExtraParams.ServerLoginParams = parameters.GetObject("loginParams");
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.MigrateHost(hostInfo, (ok) => {
				BaseAuthentication.ExtraParams.ServerLoginParams = null;
			});
		}
		#endregion

		#region Lobby main commands
		/// <summary>
		/// Throttled by the global seconds_between_campaigns (default 60) against the client's last
		/// show time. For example, last shown at 1000 s and now 1045 s gives a delta of 45, so
		/// nothing happens. The leave-game flag is cleared before chaining so its campaign is
		/// queued at most once, and the timestamp is updated as soon as the chain starts, not when
		/// it ends.
		/// </summary>
		protected virtual void ShowCampaigns() {
			int secondsBetween = GameController.GetGlobalInt("seconds_between_campaigns", 60);
			long currentTimeSeconds = TimeUtils.CurrentTimeMillis() / 1000;
			long delta = currentTimeSeconds - gameClient.lastCampaignShowSeconds;
			if (delta >= secondsBetween) {
				bool bPendingShowLeaveGame = gameClient.PendingShowLeaveGameCampaign;
				gameClient.PendingShowLeaveGameCampaign = false;

				StartCoroutine(CoroutineExt.Chain(this,
					ShowCampaigns(CampaignZone.Login),
					ShowCampaigns(CampaignZone.Lobby),
					bPendingShowLeaveGame ? ShowCampaigns(CampaignZone.GameEndLeave) : null
					));
				gameClient.lastCampaignShowSeconds = TimeUtils.CurrentTimeMillis() / 1000;
			}
		}

		public override void OnReceivedLobbyPong(int games, int players, int gifts) {
			base.OnReceivedLobbyPong(games, players, gifts);
			// Both labels are needed before either is updated, matching OnAwake.
			if (labelNumPlayers != null && labelNumGames != null) {
				labelNumPlayers.text = players.ToString();
				labelNumGames.text = games.ToString();
			}
		}

		private void OnReceivedTournamentNext(ServerCommand command) {
			SFSObject obj = (SFSObject)command.SmartFoxEvent.Params["params"];
			ISFSObject tournament = obj.GetSFSObject("tournament");
			// A next tournament counts as pending only if the event carries a "tournament" object.
			HasTournamentNext = tournament != null;
		}

		private void OnReceivedTournamentWinTournament(ServerCommand command) {
			OpenPopupUnique<PopupTournamentResult>((p) => {
				p.Init(PopupTournamentResult.Result.WinTournament, -1);
			});
		}

		private void OnReceivedTournamentWinRound(ServerCommand command) {
			BaseEvent evt = command.SmartFoxEvent;
			SFSObject parameters = (SFSObject) evt.Params["params"];

			// Only a round win passes a real value, the server's "nextRound"; the other results
			// pass -1.
			OpenPopupUnique<PopupTournamentResult>((p) => {
				p.Init(PopupTournamentResult.Result.WinRound, parameters.GetLong("nextRound"));
			});
		}

		private void OnReceivedTournamentLoseRound(ServerCommand command) {
			OpenPopupUnique<PopupTournamentResult>((p) => {
				p.Init(PopupTournamentResult.Result.LoseRound, -1);
			});
		}

		#endregion

		#region Scene Sequence
		/// <summary>
		/// Campaigns and PostDelayedStart run here, after the travel transition, not in OnStart, so
		/// they happen once the scene is actually on screen.
		/// </summary>
		override public void TravelTransitionFinished(){
			base.TravelTransitionFinished();
			ShowCampaigns();
			PostDelayedStart();
		}

		//Use instead of OnStart because of the traveling
		protected virtual void PostDelayedStart() {
			CheckForFrontendError();
		}
		#endregion

		#region Class Events
		protected override void OnLobbyJoin() {
			base.OnLobbyJoin();

			// Actualiza el popup de crear partida para mostrar amigos
			PopupCreateGame popupCreateGame = FindPopup<PopupCreateGame>();
			if (popupCreateGame != null) {
				popupCreateGame.RefreshSocialUI();
			}

			// While a travel is still running, the loading screen is left for the travel to close.
			if(!Traveler.IsTraveling) {
				CloseLoading();
			}
		}

		protected override void OnRoomJoin() {
			base.OnRoomJoin();
			// Square devices are checked before tablets, so a device that matches both gets the
			// 4:3 scene.
			if (ScreenUtils.IsSquareDevice()) {
				TravelToScene(!string.IsNullOrEmpty(AspectRatio4x3GameSceneName) ? AspectRatio4x3GameSceneName : "GameScene");
			} else if (ScreenUtils.IsTabletDevice()) {
				TravelToScene(!string.IsNullOrEmpty(TabletGameSceneName) ? TabletGameSceneName : "GameScene");
			} else {
				TravelToScene(!string.IsNullOrEmpty(GameSceneName) ? GameSceneName : "GameScene");
			}
		}

		protected override void OnUpdate() {
			base.OnUpdate();
			CheckForIdleAd();
		}

		protected virtual void OpenPopupWelcome() {
			if (gameClient.FeaturesWelcomePopup() && gameClient.IsNewPlayer) {
				OpenPopup<PopupWelcome>((p) => {
					p.InitPopup(gameClient.InitialCoins);
				});
			}
		}

		/// <summary>
		/// The rate popup opens if no version was ever stored or the stored version differs from
		/// the current GameVersion. ShowRatePopup is cleared either way, so it is not checked again
		/// until something sets it back to true.
		/// </summary>
		protected virtual void OpenPopupRateApp() {
			if (gameClient.FeaturesRatePopup() && gameClient.ShowRatePopup) {
				if (!PlayerPrefs.HasKey("popupRateShowed")) {
					OpenPopup<PopupRate>();
				} else {
					int versionRateShowed = PlayerPrefs.GetInt("popupRateShowed");
					if (versionRateShowed != gameClient.GameVersion) {
						OpenPopup<PopupRate>();
					}
				}
				gameClient.ShowRatePopup = false;
			}

		}

		/// <summary>
		/// A touch, a held left mouse button or an ad on screen resets the idle clock. Once idle
		/// time passes idle_ad_timer (default 60 s), an "idle" ad is requested and the clock
		/// resets; for example, with the last touch at 100 s the request comes on the first frame
		/// after 160 s.
		/// </summary>
		private void CheckForIdleAd() {
			if (!PersistentSingleton<AdController, ShowInHierarchy>.Instance.SceneAllowsAds) {
				return;
			}
			if ( (Input.touchCount > 0) || (Input.GetMouseButton(0)) || PersistentSingleton<AdController, ShowInHierarchy>.Instance.ShowingAd() ) {
				lastInteraction = Time.time ;
			}
			if ( Time.time - lastInteraction > GameController.GetGlobalInt("idle_ad_timer", 60) ) {
				PersistentSingleton<AdController, ShowInHierarchy>.Instance.ConditionallyPlayAd(
					"idle", false, (ok) => {
					}
				);
				lastInteraction = Time.time ;
			}
		}
		#endregion
	}
}
