/*
 * Runs the login screen. It shows a loading state and loads scene names from project settings. If
 * the connection is already up, it travels straight to the game or lobby according to the last
 * joined room. Otherwise it requests global properties, wires the login buttons and checks stored
 * sessions for Facebook, TalsaVik, AccountKit and, when enabled, Google Plus, retrying the first
 * that reports ready or else showing the buttons. A guest button logs in with stored generated
 * credentials or registers and stores new ones.
 */
using System.Security.Cryptography;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class LoginScene : Scene
    {
        /// <summary>
        /// Defaults only: OnStart replaces all four names from the project's scene settings, and
        /// GoToLobby and GoToGame fall back to default names when a setting is empty.
        /// </summary>
        public string LobbySceneName = "LobbyScene";
        public string GameSceneName = "GameScene";
        public string TabletGameSceneName = "GameScene";
        public string AspectRatio4x3GameSceneName = "GameScene";
        /// <summary>
        /// Set only when the global properties request succeeds; a failure still reaches
        /// OnGlobalPropertiesRequestFinished but leaves this false, which hides Google Plus login.
        /// </summary>
        private bool globalPropertiesLoaded;

        private bool hasGPlus
        {
            get { return globalPropertiesLoaded && GameController.GetGlobalFlag("gplus_login_enabled"); }
        }

        private bool hasGuest { get { return GameClient.HasGuestButton; } }

        private GameObject customLoading;
        private GameObject loginButtons;

        public override SceneType GetSceneType()
        {
            return SceneType.Login;
        }

        protected override bool HasMenuMetroButton()
        {
            return false;
        }

        protected override void OnStart()
        {
            base.OnStart();

            Instantiate(Redirector.LoadResource("Prefabs/Widgets/ToastManager"));
            GetChildSprite("WITH_NEW_UI").SetActive(false);

            string customLoadingPrefab = gameClient.GetLoginSceneGamePrefabPath();
            if (!string.IsNullOrEmpty(customLoadingPrefab))
            {
                // Prefers the game's own resource when it exists, else the shared one; the
                // instance starts hidden and SetLoading toggles it.
                GameObject customLoadingGo = Redirector.GameExists(customLoadingPrefab)
                     ? Redirector.LoadResourceGame(customLoadingPrefab) as GameObject
                     : Redirector.LoadResource(customLoadingPrefab) as GameObject;
                if (customLoadingGo != null)
                {
                    customLoading = InstantiateObject(customLoadingGo, transform, Vector3.zero);
                    customLoading.Map(go => go.SetActive(false));
                }
            }

            loginButtons = GetChildGameObject("LoginButtons");

            // Clear account cache
            gameClient.ClearPlayerCache();

            var settings = ProjectSettings.GetInstance();
            LobbySceneName = settings.SceneSettings.LobbySceneName;
            GameSceneName = settings.SceneSettings.GameSceneName;
            TabletGameSceneName = settings.SceneSettings.TabletGameSceneName;
            AspectRatio4x3GameSceneName = settings.SceneSettings.AspectRatio4x3GameSceneName;

            // show loading until we are ready to login
            SetLoading(true);

            if (GameController.Instance.Connection.IsConnectionReady())
            {
                // Connection already up: the last joined room decides between the game and the
                // lobby.
                if (GameController.Instance.Client.GetLastJoinedRoom().IsGame)
                {
                    OnRoomJoin();
                }
                else
                {
                    OnLobbyJoin();
                }
            }
            else
            {
                // if it came from a soft reconnect ignore global properties request, because we have to reconnect rooms/lobby
                if (!ConnectionUI.IsReconnectPending)
                {
                    // Both the success and failure callbacks continue to
                    // OnGlobalPropertiesRequestFinished; only success marks the properties loaded.
                    GameController.Instance.Connection.TryRequestGlobalProperties(() =>
                    {
                        globalPropertiesLoaded = true;
                        OnGlobalPropertiesRequestFinished();
                    }, OnGlobalPropertiesRequestFinished, false);
                }
            }
        }

        public override void OnConnectionJobChanged()
        {
            // Loading stays shown while a connection job runs or once the connection is ready,
            // when travel follows; otherwise the buttons show.
            SetLoading(GameController.Instance.Connection.HasRunningJob() ||
                       GameController.Instance.Connection.IsConnectionReady());
        }

        protected override void OnLobbyJoin()
        {
            base.OnLobbyJoin();
            GoToLobby();
        }

        /// <summary>
        /// Joining a room leads to the game scene; this also runs from OnStart when the connection
        /// is already up.
        /// </summary>
        protected override void OnRoomJoin()
        {
            base.OnRoomJoin();
            GoToGame();
        }

        public override bool OnBackButtonPressed()
        {
            // Returns true so the back press counts as handled; the app quits only when the exit
            // dialog returns Ok.
            ShowDialog("PopupError.GenericTitle", "PopupGeneric.Exit", delegate(PopupGeneric.ResultCode code)
            {
                if (code == PopupGeneric.ResultCode.Ok)
                {
                    Application.Quit();
                }
            }, true, true);
            return true;
        }

        private void OnGlobalPropertiesRequestFinished()
        {
            // Buttons are wired before any early return, so they work whenever loading is later
            // hidden.
            InitLoginButtons();

            TalsavikConnection conn = GameController.Instance.Connection;
            // A running job is already handling login; loading stays up and OnConnectionJobChanged
            // updates it.
            if (conn.HasRunningJob())
            {
                return;
            }

            if (!CheckForFrontendError())
            {
                // Checks providers one after another through callbacks: Facebook, then TalsaVik,
                // then AccountKit, then Google Plus when enabled. The first that reports ready is
                // retried and the chain stops; if none is ready, loading is hidden to wait for
                // input.
                conn.Status(TalsavikConnection.LoginType.Facebook, delegate(bool ready)
                {
                    if (ready)
                    {
                        // reconnect
                        conn.Retry(TalsavikConnection.LoginType.Facebook);
                    }
                    else
                    {
                        conn.Status(TalsavikConnection.LoginType.TalsaVik, delegate(bool ready2)
                        {
                            if (ready2)
                            {
                                // reconnect
                                conn.Retry(TalsavikConnection.LoginType.TalsaVik);
                            }
                            else
                            {
                                conn.Status(TalsavikConnection.LoginType.AccountKit, delegate(bool akReady)
                                {
                                    if (akReady)
                                    {
                                        conn.Retry(TalsavikConnection.LoginType.AccountKit);
                                        return;
                                    }
                                    if (hasGPlus)
                                    {
                                        conn.Status(TalsavikConnection.LoginType.GooglePlus, delegate(bool gpReady)
                                        {
                                            if (gpReady)
                                            {
                                                // reconnect
                                                conn.Retry(TalsavikConnection.LoginType.GooglePlus);
                                            }
                                            else
                                            {
                                                // wait for input
                                                SetLoading(false);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        // wait for input
                                        SetLoading(false);
                                    }
                                });
                            }
                        });
                    }
                });
            }
            else
            {
                // A frontend error skips automatic login and shows the buttons.
                SetLoading(false);
            }
        }

        private void InitLoginButtons()
        {
            Button buttonFbLogin = GetChildButton("ButtonFbLogin");
            buttonFbLogin.OnTouched = delegate { GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Facebook); };

            Button buttonGPlusLogin = GetChildButton("ButtonGPlusLogin");
            buttonGPlusLogin.OnTouched = delegate { GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.GooglePlus); };

            Button buttonSignUpPopup = GetChildButton("ButtonSignUp");
            buttonSignUpPopup.OnTouched = delegate { OpenPopup<PopupSignUp>(); };

            Button buttonLoginPopup = GetChildButton("ButtonLogin");
            buttonLoginPopup.OnTouched = delegate
            {
                // The login popup's Facebook button reuses the main Facebook handler.
                OpenPopup<PopupLogin>(popup => { popup.GetChildButton("ButtonFacebook").OnTouched = buttonFbLogin.OnTouched; });
            };

            // shrink buttons for 3:4 devices
            if (AspectRatio == ScreenAspectRatio.Ratio3X4)
            {
                // Multiplies the current scale rather than setting it, so each call shrinks by a
                // further 0.8; e.g. two calls leave 0.64.
                loginButtons.transform.localScale *= 0.8f;
            }
            PositionLoginButtons();
        }

        private void PositionLoginButtons()
        {
            // Google Plus and guest together are treated as an invalid setup, but this only logs
            // and the Google Plus layout below still applies.
            if (hasGPlus && hasGuest)
            {
                Debug.LogError("Invalid login button setup: hasGPlus:" + hasGPlus + ", hasGuest:" +
                                 hasGuest);
            }

            Transform farLeft = GetChildTransform("FarLeftVirtualPosition");
            Transform center = GetChildTransform("CenterVirtualPosition");
            Transform farRight = GetChildTransform("FarRightVirtualPosition");
            Transform left = GetChildTransform("LeftVirtualPosition");
            Transform right = GetChildTransform("RightVirtualPosition");

            Transform fbButtons = GetChildTransform("FbGroup");
            Transform gplusButtons = GetChildTransform("GPlusGroup");
            Transform emailButtons = GetChildTransform("EmailGroup");
            Transform guestButtons = GetChildTransform("GuestGroup");

            bool hideFb = false;

            gplusButtons.SetActive(hasGPlus && !hideFb);
            guestButtons.SetActive(hasGuest && !hideFb);
            emailButtons.SetActive(!hideFb);

            if (hideFb)
            {
                fbButtons.transform.localPosition = center.transform.localPosition;
            }
            else
            {
                // With Google Plus: Facebook far left, Google Plus center, email far right. With
                // neither: Facebook left, email right. With guest: Facebook far left, email far
                // right, and the guest group keeps its own position.
                if (hasGPlus)
                {
                    fbButtons.transform.localPosition = farLeft.transform.localPosition;
                    gplusButtons.transform.localPosition = center.transform.localPosition;
                    emailButtons.transform.localPosition = farRight.transform.localPosition;
                }
                else
                {
                    if (!hasGuest)
                    {
                        fbButtons.transform.localPosition = left.transform.localPosition;
                        emailButtons.transform.localPosition = right.transform.localPosition;
                    }
                    else
                    {
                        fbButtons.transform.localPosition = farLeft.transform.localPosition;
                        emailButtons.transform.localPosition = farRight.transform.localPosition;

                        //login with guest account
                        Button buttonGuestLogin = GetChildButton("ButtonGuestLogin");
                        buttonGuestLogin.OnTouched = delegate
                        {
                            //check if guest account exists
                            var hasGuestAccount = PlayerPrefs.HasKey("guest.email");
                            SetLoading(true);
                            // A guest account already stored on this device is reused; otherwise a
                            // new one is registered.
                            if (hasGuestAccount)
                            {
                                // Logs in with the stored email and password, then retries
                                // TalsaVik login.
                                TalsavikAuthentication.Login(PlayerPrefs.GetString("guest.email"),
                                    PlayerPrefs.GetString("guest.pass"),
                                    delegate(TalsavikCredentials credentials)
                                    {
                                        PSLog.L(CommonLogCategories.Connection, true).Invoke(PSLog.Format("Login ok"));
                                        GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.TalsaVik);
                                    }, delegate(TalsavikCredentials.Error error)
                                    {
                                        PSLog.L(CommonLogCategories.Connection, true).Invoke(PSLog.Format("Login ERROR: {0}", error.DebugText()));
                                        // On failure loading is hidden so the buttons can be used
                                        // again.
                                        SetLoading(false);
                                    });
                            }
                            else
                            {
                                // The suffix is the last 4 digits of the millisecond timestamp
                                // plus the first 8 characters of a separate random string; e.g. a
                                // timestamp ending 561234 gives 1234 followed by 8 random
                                // characters, 12 in all. The password is another fresh
                                // 16-character string.
                                string cts = Utils.GetCurrentUnixTimestampMillis().ToString();
                                cts = cts.Substring(cts.Length - 4) + CreateGuestPassword().Substring(0, 8); //last 4 and 8 random
                                //create account with this data
                                string guestEmail = "guest." + cts + "@yopmail.com";
                                string guestUsername = "guest" + cts;
                                string guestPwd = CreateGuestPassword();
                                TalsavikAuthentication.Register(guestEmail, guestUsername, guestPwd, "MALE",
                                    delegate(TalsavikCredentials credentials)
                                    {
                                        PSLog.L(CommonLogCategories.Connection, true).Invoke(PSLog.Format("Registration OK"));
                                        //STORE DATA ON PLAYERPREFS
                                        PlayerPrefs.SetString("guest.email", guestEmail);
                                        PlayerPrefs.SetString("guest.pass", guestPwd);
                                        GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.TalsaVik);
                                    }, delegate(TalsavikCredentials.Error error)
                                    {
                                        PSLog.L(CommonLogCategories.Connection, true).Invoke(PSLog.Format("Registration ERROR: {0}", error.DebugText()));
                                        SetLoading(false);
                                    });
                            }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 16-character string from 26 lowercase letters and 10 digits, drawing one random
        /// byte per attempt.
        /// </summary>
        private static string CreateGuestPassword()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            const int length = 16;
            // 256 % 36 is 4, so limit is 252 and bytes 252 to 255 are redrawn; since 252 is 7 x
            // 36, each of the 36 characters is equally likely.
            int limit = 256 - (256 % chars.Length);
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            byte[] buffer = new byte[1];
            char[] result = new char[length];
            int i = 0;
            while (i < length)
            {
                rng.GetBytes(buffer);
                if (buffer[0] < limit)
                {
                    result[i++] = chars[buffer[0] % chars.Length];
                }
            }
            return new string(result);
        }

        private void SetLoading(bool loading)
        {
            customLoading.Map(b => b.SetActive(loading));
            loginButtons.SetActive(!loading);
            // Showing the buttons calls CreateEndPoint with false, while GoToLobby and GoToGame
            // call it with true before travelling.
            if (!loading)
            {
                PersistentSingleton<PriroVio.VelteVioController, ShowInHierarchy>.Instance.PushController.CreateEndPoint(false);
            }
        }

        protected void GoToLobby()
        {
            PersistentSingleton<PriroVio.VelteVioController, ShowInHierarchy>.Instance.PushController.CreateEndPoint(true);
            TravelToScene(!string.IsNullOrEmpty(LobbySceneName) ? LobbySceneName : "LobbyScene", "PopupLoading.connecting");
        }

        protected void GoToGame()
        {
            PersistentSingleton<PriroVio.VelteVioController, ShowInHierarchy>.Instance.PushController.CreateEndPoint(true);
            // Square devices are checked first and get the 4:3 scene, then tablets get the tablet
            // scene, and all others get the phone scene; any empty name falls back to GameScene.
            TravelToScene(!ScreenUtils.IsSquareDevice()
                  ? (!ScreenUtils.IsTabletDevice()
                      ? (!string.IsNullOrEmpty(GameSceneName) ? GameSceneName : "GameScene")
                      : (!string.IsNullOrEmpty(TabletGameSceneName) ? TabletGameSceneName : "GameScene"))
                  : (!string.IsNullOrEmpty(AspectRatio4x3GameSceneName) ? AspectRatio4x3GameSceneName : "GameScene"), "PopupLoading.connecting");
        }

    }
}
