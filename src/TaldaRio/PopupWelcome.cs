/*
 * Shows the welcome popup with the starting coin amount, five player cards, the game logo and a
 * downloaded background. InitPopup fills the cards from the player's friends when there are at
 * least five, and otherwise asks the lobby for users and fills them in OnReceivedLobbyUsers. After
 * setting the logo it starts the background download, and the download callback runs the scale-in
 * intro. IntroTween keeps the popup at zero scale until then, so it appears only after that
 * callback.
 */
using UnityEngine;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class PopupWelcome : Popup
    {
        string BackgroundFtpPath;
        private const string REMOTE_LOGO_URL = "graphicsResources/mobile/{0}/themes/{1}/{2}/logo";

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            SubscribeToServerEvent("lobby.listUsers", OnReceivedLobbyUsers);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            Closable = false;
            GetChildButton("ButtonPlayNow").OnTouched += delegate(Button Button)
            {
                var scene = Node.CurrentScene;
                // Play Now reuses the last game mode when there is one and a current scene exists;
                // otherwise it sends a request without a mode.
                if (scene != null && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.LastGameMode != null)
                {
                    gameClient.RequestPlayNow(PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.LastGameMode);
                    return;
                }
                gameClient.RequestPlayNow();
            };
        }

        public void InitPopup(int initialCoins)
        {
            BackgroundFtpPath = ProjectSettings.GetCDNWelcomeUrl(ProjectSettings.GetGameName(), "background");
            GetChildLabel("LabelCoins").text = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupWelcome.subtitle", initialCoins);

            var friends = this.GetAllChildrenWidget<WelcomeFriendWidget>(GetChildGameObject("Friends"));
            // With five or more friends, each card gets the friend with the same index in the
            // friends collection, and no server request is made.
            if (gameClient.Player.Friends.Count >= 5)
            {
                var counter = 0;
                foreach(var friend in friends)
                {
                    friend.Init(gameClient.Player.Friends.ElementAt(counter));
                    counter++;
                }
            }
            else
            {
                gameClient.RequestLobbyUsers();
            }

            ApplyRemoteLogoTo(GetChildGameObject("GameLogo"), PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetSceneName());
            gameClient.IsNewPlayer = false;
        }

        private void OnReceivedLobbyUsers(ServerCommand command)
        {
            var response = command.SmartFoxEvent;
            var result = (Sfs2X.Entities.Data.SFSObject)response.Params["params"];
            var userData = result.GetSFSArray("ud");

            // Each entry of ud is itself an array, read here at index 1 for the username, 8 for
            // the level and 6 for the coins. With fewer than five users, the whole Friends group
            // is hidden instead of being partly filled.
            if (userData.Count >= 5)
            {
                var friends = this.GetAllChildrenWidget<WelcomeFriendWidget>(GetChildGameObject("Friends"));
                for (int i = 0; i < 5; i++)
                {
                    string username = userData.GetSFSArray(i).GetUtfString(1);
                    int currentLevel = userData.GetSFSArray(i).GetInt(8);
                    long coins = userData.GetSFSArray(i).GetLong(6);
                    friends[i].Init(currentLevel, username, coins);
                }
            }
            else
            {
                GetChildGameObject("Friends").SetActive(false);
            }
        }

        private void DownloadBackground()
        {
            DownloadImage(BackgroundFtpPath, GetChildGameObject("Background"), DownloadController.CacheType.ExpireTime, null, Vector2.zero, (result, go) =>
            {
                // Intro runs whatever result the download reports, so the popup still becomes
                // visible when the background does not load.
                Intro();
            });
        }

        private void ApplyRemoteLogoTo(GameObject go, string sceneName)
        {
            var remoteSprite = go == null ? null : go.GetComponent<RemoteSprite>();

            remoteSprite.Map(r =>
            {
                r.CacheType = DownloadController.CacheType.Version;
                r.SetSpriteLocale(Singleton<ThemeManager, SingletonNoFeatures>.Instance.GetLogoPath("login"));
            });

            // The background download, and through it the intro, starts only here, so InitPopup
            // has to be called for the popup to appear.
            DownloadBackground();
        }

        public override void IntroTween()
        {
            /* Don't use, we don't want to animate from popup.Intro.Invoke it will
             * be triggered when DownloadImage.success.cb */
            transform.localScale = Vector3.zero;
        }
        /// <summary>
        /// Grows the popup from zero scale with an elastic-out interpolator, replacing the standard
        /// intro that IntroTween turns off.
        /// </summary>
        private void Intro()
        {
            transform.localScale = Vector3.zero;
            var scale = new NodeActionScaleTo(0.8f, 1, false);
            scale.Interpolator = new Interpolator.ElasticOut(0.6f);
            RunAction(scale);
        }

        public override bool AffectsMiniGame()
        {
            return false;
        }
    }
}
