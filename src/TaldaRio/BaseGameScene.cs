using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	/// <summary>
	/// Base for all game scenes: keeps the game state, turn, seat and clock values sent by the
	/// server, and the handlers that every game shares.
	/// </summary>
	public abstract class BaseGameScene : Scene {
		protected byte currentGameState;															// Game state from the server
		protected byte currentTurn;																	// Turn from the server
		protected byte currentStep;																	// Step from the server
		protected bool gameStarted;                                                                 // Whether we are in the middle of a game or not
		/// <summary>
		/// This starts as true, so if the exit popup opens before any game state arrives, it is
		/// told the game is stopped.
		/// </summary>
		protected bool gameStopped = true;															// Whether the game is stopped, and cannot finish the turn normally
		protected bool gameEnded;                                                                   // Whether we are finished with the game or not
		protected int playerPosition;																// Local player position in the game
		protected int numPlayersGame;																// Player actually in the game
		protected int maxPlayersGame;																// Maximum allowed players in the game		
		protected float roomTimeTurn;																// Game turn max time, may vary

		protected bool requestActive;																// Whether we have made a request that we are waiting answer.
		protected bool bLogoutOnRoomExit;															// Logout after room exited								

		// These are game times gotten from the server when a player has ended turn, and can be used to draw clocks
		// for each player in the game.
		public long turnTimeGoal { get; protected set; }											// Time in millis to end the turn, for example when we want to address the turn to the next player
		public long turnTimeProgressLeft { get; protected set; }									// Exact time in millis left for the current turn, to synchronize all clients.
		public long turnTimeStart { get; protected set; }											// Exact time in millis when the current turn started, to synchronize all clients.

		public bool HasManualAbsent = true;															// Whether the scene has the absent player button
		public bool HasChatButton = true;															// Whether the scene has a chat button or not
		public bool HasMultiLocaleChat = true;														// Whether the scene has a chat button to choose language or not

		public List<string> PalomasMessages = new List<string>();									// List of the messages that PalomaTips will say

		#region Gets

		public bool IsGameStarted() {
			return this.gameStarted;
		}

		public bool IsGameStopped() {
			return this.gameStopped;
		}

		public bool IsGameEnded() {
			return this.gameEnded;
		}

		/// <summary>
		/// Returns a user variables representing the local player.
		/// </summary>
		/// <value>The local player.</value>
		public UserVariables LocalPlayer {
			get {
				// Returns null for a negative position or an empty PlayerList, so callers must
				// check for null.
				if (playerPosition >= 0 && playerPosition < PlayerList.Count) {
					return PlayerList[playerPosition];
				}
				return null;
			}
		}

		/// <summary>
		/// Returns a user variables representing the current player.
		/// </summary>
		/// <value>The current player.</value>
		public UserVariables CurrentPlayer {
			get {
				// currentTurn is a byte, so only the upper bound can fail. For example, turn 4
				// with four entries returns null.
				if (currentTurn >= 0 && currentTurn < PlayerList.Count) {
					return PlayerList[currentTurn];
				}
				return null;
			}
		}

		/// <summary>
		/// Returns a list with the usable player list.
		/// </summary>
		public List<UserVariables> GetUsableUserVariablesList() {
			List<UserVariables> newUVsList = new List<UserVariables>();
			for (int i = 0; i < PlayerList.Count; i++) {
				// Entries with a talsavik id of 0 are skipped. The result is a new list in
				// PlayerList order, so changing it leaves PlayerList untouched.
				if (PlayerList[i].TalsavikId != 0) {
					newUVsList.Add(PlayerList[i]);
				}
			}
			return newUVsList;
		}

		protected override string GetChatWidgetName() {
			return "GameChat";
		}

		protected override bool OnCheckValidMessage(WidgetChat.LoggedChatMessage msg, string chatLocale) {
			// With multi-locale chat, every user message is accepted whatever its locale. All
			// other cases are left to the base rule.
			if (msg.Type == WidgetChat.ChatMessageType.USER) {
				if (HasMultiLocaleChat) {
					return true;
				}
			}
			return base.OnCheckValidMessage(msg, chatLocale);
		}

		public override Scene.SceneType GetSceneType() {
			return SceneType.Game;
		}

		public int NumPlayers {
			get { return this.numPlayersGame; }
		}

		public int MaxPlayers {
			get { return this.maxPlayersGame; }
		}

		public int PlayerPosition {
			get { return this.playerPosition; }
		}

		#endregion

		/**************************** SERVER COMMANDS **************************************/

		#region Scene Life Cycle
		protected override void OnAwake() {
			base.OnAwake();
			gameClient.RequestServerTimeUpdate();

			Button button = GetChildButton("ButtonTips");
			button.Map<Button>((b) => {
				// With no positive tips price, the button is hidden and never gets a touch
				// handler.
				if (gameClient.GetPalomasTipPrice() <= 0) {
					b.SetActive(false);
					return;
				}
				b.OnTouched = (Button bb) => {
					gameClient.PalomasTips();
				};
			});

			Button buttonLockCoins = GetChildButton("ButtonLockCoins");
			if (buttonLockCoins) {
				if (gameClient.Player.UserVariables.MaxCoins > 0) {
					LabelAnimatedNumber labelAnimatedNumber = GetChildWidget<LabelAnimatedNumber>("GridCoins/LabelNumCoins");
					if (labelAnimatedNumber) {
						// Removing before adding keeps a single subscription, so UpdateGridCoins
						// runs once per finished value even if OnAwake runs again.
						labelAnimatedNumber.OnNextValueFinished -= UpdateGridCoins;
						labelAnimatedNumber.OnNextValueFinished += UpdateGridCoins;
					}

					buttonLockCoins.OnTouched = (Button _) => {
						// The callback does not read accept, so coin packs are requested however
						// the message is closed.
						ShowMessage(Locales.Instance.Get("LockLimit.Message"), Locales.Instance.Get("LockLimit.Title"), (bool accept) => {
							gameClient.RequestCurrencyPacks(CurrencyType.Coins);
						}, null);
					};

					GridLayout grid = GetChildWidget<GridLayout>("GridCoins");
					grid.LayoutLater();
				} else {
					buttonLockCoins.SetActive(false);
				}
			}
		}

		private void UpdateGridCoins() {
			Button buttonLockCoins = GetChildButton("ButtonLockCoins");
			// The grid is relaid only while the lock button is shown. The button is hidden when
			// MaxCoins is 0 or less.
			if (buttonLockCoins && buttonLockCoins.IsActive()) {
				GridLayout grid = GetChildWidget<GridLayout>("GridCoins");
				grid.LayoutLater();
			}
		}

		protected override void OnStart() {
			base.OnStart();
			
			// Received Player Status event, process pending right after load now
			if (gameClient.CachedPlayerStatusCommand != null) {
				// A player status that arrived before this scene existed was cached by the client
				// and is replayed here, after base start-up.
				OnReceivedPlayerStatus(gameClient.CachedPlayerStatusCommand);
			}

			StartCoroutine(ShowCampaigns(CampaignZone.Game));
		}

		protected override void PlayWelcome(bool initialLogin) {
            base.PlayWelcome(initialLogin);
			if (CurrentShouter != null) {
				CurrentShouter.QueueShout(CommonShouterKeys.WelcomeGame);
			}
		}
		#endregion

		#region Server Commands
		protected override void RegisterServerCommands() {
			base.RegisterServerCommands();

			// Register server events
			SubscribeToServerExtension("doubleOrNothing.status", OnDoubleOrNothing);
			SubscribeToServerExtension("doubleOrNothing.execute", OnExecuteDoubleOrNothing);
			SubscribeToServerEvent("campaign.grantFastPromo", OnReceivedCampaignGrantFastPromo);
		}

		protected override bool OnReceivedDeleteCurrency(string reason, long amount) {
			bool processed = base.OnReceivedDeleteCurrency(reason, amount);
			// Tips are handled only when the base did not already process the removal. The reason
			// is matched ignoring case.
			if (!processed && reason.Equals("tipsStewardess", System.StringComparison.InvariantCultureIgnoreCase)) {
				OnReceivedPalomasTips(amount);
				return true;
			}
			return processed;
		}

		protected virtual void UpdatePalomasMessages() {
			// Messages are loaded only while the list is null or empty, so a list filled earlier
			// is kept.
			if (PalomasMessages == null || PalomasMessages.Count == 0) {
				PalomasMessages = Locales.Instance.GetMatching(new Wildcard("PalomaTips.Messages.*", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
			}
		}

		public string GetPalomasMessage() {
			UpdatePalomasMessages();
			// Returns an empty string when no locale key matches. The caller then skips the toast,
			// but the sound still plays.
			return PalomasMessages.Count > 0 ? PalomasMessages.PickRandom() : string.Empty;
		}

		protected virtual void OnReceivedPalomasTips(long amount) {
			PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("launchTip", true);
			string message = GetPalomasMessage();
			if (!string.IsNullOrEmpty(message)) {
				ToastManager.FireInfoToast(Locales.Instance.Get("PalomaTips.Title"), message);
			}
		}

		private void OnDoubleOrNothing(ISFSObject obj) {
			long nextPrize = obj.GetLong("nextWinl");
			// New players never see the offer, and a prize of 0 or less is ignored. The popup
			// opens after a 1 second delay.
			if (!gameClient.IsNewPlayer && nextPrize > 0) {
				StartCoroutine(OpenDoubleOrNothingPopup(nextPrize, 1f));
			}
		}

		private void OnExecuteDoubleOrNothing(ISFSObject obj) {
			bool result = obj.GetBool("result");
			long prize = obj.GetLong("winl");
			long nextPrize = obj.GetLong("nextWinl");

			PopupDoubleOrNothing popup = GetWidget<PopupDoubleOrNothing>("PopupDoubleOrNothing");
			popup.HandleResult(result, prize, nextPrize);
		}
		#endregion

		#region Class Events
		protected virtual IEnumerator OpenDoubleOrNothingPopup(long nextPrize, float delay) {
			yield return new WaitForSeconds(delay);
			// The check runs after the delay, by object name, so an offer that arrived during the
			// wait does not open a second popup.
			GameObject popup = GameObject.Find("PopupDoubleOrNothing");
			if (popup == null) {
				OpenPopupUnique<PopupDoubleOrNothing>((p) => {
					// Both Init arguments are the announced next prize.
					p.Init(nextPrize, nextPrize);
				});
			}
		}
		#endregion

		#region Methods

		public override bool OnBackButtonPressed() {
			bool ret = base.OnBackButtonPressed();
			// The base gets the first chance at the back key. Otherwise an exit popup opens and
			// the key counts as handled.
			if (!ret) {			
				ExitGame();
				ret = true;
			}
			return ret;
		}

		public virtual void ExitGame(bool bPendingLogout = false){
			// Calling with false clears a logout requested earlier.
			bLogoutOnRoomExit = bPendingLogout;
			OpenPopupExitGame() ;
		}

		protected virtual void OpenPopupExitGame() {

			OpenPopup<PopupExitGame>((p) => {
				p.Init(gameStopped);
			});

		}

		protected virtual void InitGame(int maxPlayers) {
			// Do nothing;
		}
		

		/// <summary>
		/// Returns a boolean indicating if the local player is the current player in the game.
		/// </summary>
		/// <returns><c>true</c>, if the local player is the current player, <c>false</c> otherwise.</returns>
		public bool IsLocalPlayerTurn() {
			// The cast makes this call the seat-position overload. A long argument would instead
			// be compared with the talsavik id.
			return this.IsLocalPlayerTurn((int)this.currentTurn);
		}

		/// <summary>
		/// Whether the local player is the current player in the game.
		/// </summary>
		/// <returns><c>true</c>, if the local player at the given turn, <c>false</c> otherwise.</returns>
		/// <param name="turn">Turn.</param>
		public bool IsLocalPlayerTurn(int turn) {
			// Compares seat indices. The long overload compares the talsavik id, so the argument's
			// type decides which meaning is used.
			return (this.playerPosition == turn);
		}

		/// <summary>
		/// Whether the local player is the current player in the game, using its talsavik id.
		/// </summary>
		/// <returns><c>true</c>, if the local player at the given turn, <c>false</c> otherwise.</returns>
		/// <param name="turn">Talsavik Id to check.</param>		
		public bool IsLocalPlayerTurn(long turn) {
			return this.gameClient.GetPlayerTalsavikId() == turn;
		}

		protected override void OnReceivedLobbyUserVariables (ServerCommand command){			
			UserVariables uv = new UserVariables ();
			uv.UpdateUser (command);
			// The id and nickname are cached before the base handler runs.
			gameClient.SetCachedTalsavikId(uv.PlayerId, uv.TalsavikId, uv.NickName);

			base.OnReceivedLobbyUserVariables (command);

			// Comprobar si tiene que irse de la sala si esta vacia
			if("LEAVE_EMPTY_GAME".Equals(uv.EconomicLogType)){
				ShowLeaveEmptyGamePopup();
			} 
		}

		/// <summary>
		/// Empty here. Games override this to show their own message.
		/// </summary>
		protected virtual void ShowLeaveEmptyGamePopup(){
			// Aqui el juego motrara su propio mensaje si quiere.
		}

		#endregion
	}
}
