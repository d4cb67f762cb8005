/*
 * Sets up the lobby scene. On awake it decides whether creating a game is locked by player level.
 * On start it requests the create-game items and the daily gift reward, and wires the lobby
 * widget, the coin-limit button and the share button. After each travel outro it polls for the
 * lobby tutorial popup. The create-game popup is filled from the mode flags in the public fields
 * and the client's coin minimum.
 */
using TaldaRio.Extensions;
using TaldaRio.Widgets;
using UnityEngine;

namespace TaldaRio
{
    public class LobbyScene : BaseLobbyScene
    {
        /// <summary>
        /// Set in OnAwake and handed to the lobby widget in OnStart, so OnAwake must run first.
        /// </summary>
        private bool lockCreateButton;
        public bool GameNeedsMinimumLevelToCreateGame = true;
        public bool GameHasRoundsMode;
        public bool GameHasFastMode = true;
        public bool GameHasPairsMode = true;
        public bool GameHasPrivateMode = true;
        private NewLobbyWidget newLobbyWidget;
        /// <summary>
        /// Only incremented, never reset here, so after eleven attempts ShowLobbyTutorial stops
        /// opening the popup.
        /// </summary>
        protected int tutorialTrys;
        public string PopupLobbyTutorialPath = "Prefabs/Popups";

        protected override void OnAwake()
        {
            base.OnAwake();

            // check lock games
            if (gameClient != null && gameClient.LevelRanges != null)
            {
                // Locked only with at least two level ranges, the second above the player's level,
                // and the flag on; e.g. ranges {0, 5} with level 3 lock it, level 5 does not.
                lockCreateButton = gameClient.LevelRanges.Length > 1
                    && gameClient.LevelRanges[1] > gameClient.Player.UserVariables.Level
                    && GameNeedsMinimumLevelToCreateGame;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            CacheCreateGameConfigItems();

            gameClient.RequestHaveRewardAction("social.dailyGift", 1);

            if (GetChildGameObject("NewLobbyWidget") != null)
            {
                newLobbyWidget = GetChildGameObject("NewLobbyWidget").GetComponent<NewLobbyWidget>();
                newLobbyWidget.InitButtons(lockCreateButton);
            }

            Button buttonLockCoins = GetChildButton("ButtonLockCoins");
            if (buttonLockCoins)
            {
                if (gameClient.Player.UserVariables.MaxCoins > 0)
                {
                    // Only players with a coin cap keep this button; the message callback requests
                    // coin packs whatever the accept value.
                    buttonLockCoins.OnTouched = delegate
                    {
                        ShowMessage(
                            Singleton<Locales, SingletonNoFeatures>.Instance.Get("LockLimit.Message"),
                            Singleton<Locales, SingletonNoFeatures>.Instance.Get("LockLimit.Title"),
                            delegate(bool accept)
                            {
                                gameClient.RequestCurrencyPacks(CurrencyType.Coins);
                            },
                            null
                        );
                    };
                    GridLayout coinsGrid = GetChildWidget<GridLayout>("GridCoins");
                    coinsGrid.LayoutLater();
                }
                else
                {
                    buttonLockCoins.SetActive(false);
                }
            }

            Button shareButton = GetChildButton("ShareButton");
            if (shareButton)
            {
                shareButton.OnTouched = delegate
                {
                    ShareLink();
                };
            }
        }

        public override void NotifyTravelOutroCompleted(Events.AppLifeCycleTravelOutroCompletedEvent e)
        {
            base.NotifyTravelOutroCompleted(e);

            // Cancelling first keeps repeated outro events from stacking invokes; the check then
            // runs after 0.1 s and every 0.8 s until cancelled.
            CancelInvoke("ShowLobbyTutorial");
            InvokeRepeating("ShowLobbyTutorial", 0.1f, 0.8f);
        }

        /// <summary>
        /// Starts share navigation flow
        /// </summary>
        private void ShareLink()
        {
            // Builds host/home/game/name/redirect from project settings and passes it with the
            // game name to the share controller.
            string redirectUrl = string.Format("{0}/home/game/{1}/redirect",
                ProjectSettings.GetGameHost(),
                ProjectSettings.GetGameName());

            PersistentSingleton<PriroVio.VelteVioController, ShowInHierarchy>.Instance.ShareController.ShareUrl(redirectUrl, ProjectSettings.GetGameName());
        }

        public override void OnQuizzUpdated()
        {
            newLobbyWidget.Map(widget => widget.UpdateButtonQuizz());
        }

        public virtual void OpenPopupCreateGame()
        {
            // CreateGameInit is the popup's init callback, so subclasses can override it to change
            // the setup.
            OpenPopup<PopupCreateGame>(CreateGameInit);
        }

        protected virtual void CreateGameInit(PopupCreateGame popupCreateGame)
        {
            popupCreateGame.Init(GameHasRoundsMode, GameHasPairsMode, GameHasFastMode, GameHasPrivateMode,
                gameClient.MinCoinsGame, gameClient.GetDefaultGameMode());
        }

        private void CacheCreateGameConfigItems()
        {
            // Requests the private, pairs and fast game items ahead of the create-game popup.
            gameClient.Map(c =>
            {
                c.RequestPrivateGameItem();
                c.RequestPairsGameItem();
                c.RequestFastGameItem();
            });
        }

        private void DownloadPlayerProfilePicture()
        {
            Avatar playerAvatar = GetAvatar("PlayerAvatar");
            float width = playerAvatar.GetComponent<Renderer>().bounds.size.x;
            float height = playerAvatar.GetComponent<Renderer>().bounds.size.y;
            // Image at 0.56 scale, offset by 5% of the avatar's width and 5.5% of its height, one
            // sorting order below the avatar renderer so it draws behind it.
            playerAvatar.InitImage(gameClient.GetPlayerTalsavikId(), 0.56f, 0.56f, 0.0f,
                new Vector3(width * 0.05f, height * 0.055f, 0), "UI",
                playerAvatar.GetComponent<Renderer>().sortingOrder - 1);
        }

        protected virtual void ShowLobbyTutorial()
        {
            // Does nothing once the tutorial step reaches 3; otherwise each call cancels the
            // repeating invoke, so one outro gives at most one popup attempt, and past ten
            // attempts it only cancels.
            if (Settings.TutorialUserSettings.Step < 3)
            {
                if (tutorialTrys > 10)
                {
                    CancelInvoke("ShowLobbyTutorial");
                }
                else
                {
                    tutorialTrys++;
                    CancelInvoke("ShowLobbyTutorial");
                    OpenPopupUnique<PopupLobbyTutorial>(PopupLobbyTutorialPath,
                        delegate(PopupLobbyTutorial p) { p.Init(); });
                }
            }
        }
    }
}
