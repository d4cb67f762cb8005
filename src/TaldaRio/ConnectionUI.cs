/*
 * Turns connection and login failures into one of three UI outcomes: a reconnect popup, a
 * maintenance popup, or a trip to the login scene with a localized error. The reconnect popup
 * waits out scene travel when input is blocked. If the popup is destroyed without a button press
 * while the connection is neither busy nor ready, it reopens after two seconds. Loading popups are
 * opened per connection job type. When a job finishes, they are closed together with the
 * maintenance and reconnect popups.
 */
using TaldaRio;
using TaldaRio.Connection;
using TaldaRio.Extensions;
using System;
using UnityEngine;
namespace TaldaRio {
    public static class ConnectionUI {
        /// <summary>
        /// True only while a forced travel to the login scene runs before the reconnect popup can
        /// be shown.
        /// </summary>
        public static bool IsReconnectPending { get; private set; }

        public const string RECONNECTING_POPUP_TAG = "ConnectionUI.PopupReconnecting";
        public const string LOADING_POPUP_TAG = "ConnectionUI.PopupLoading";

        /// <summary>
        /// While a scene travel blocks input, the popup cannot appear now. The code forces travel
        /// to the login scene and calls itself again on arrival. A travel that does not block input
        /// is interrupted instead, and the popup opens in the current scene.
        /// </summary>
        private static void ShowReconnectPopup (Action retry = null) {
            if (Traveler.IsTraveling) {
                if (WidgetContainer.InputBlocked) {
                    IsReconnectPending = true;

                    Traveler.TravelToScene(
                        Traveler.TravelConfig.Force(
                            GetLoginSceneName (), delegate {
                                // The flag is cleared before the recursive call. That call checks
                                // Traveler.IsTraveling again.
                                IsReconnectPending = false;
                                ShowReconnectPopup(retry);
                            }));
                    return;
                } else {
                    Traveler.Interrrupt();
                }
            }

            ShowReconnectPopupInternal (retry);
        }

        /// <summary>
        /// Shows nothing when there is no current scene. A popup already open under
        /// RECONNECTING_POPUP_TAG is not duplicated.
        /// </summary>
        private static void ShowReconnectPopupInternal (Action retry = null) {
            PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format("Displaying Reconnect Popup"));
            Scene currentScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
            if (currentScene == null) {
                PSLog.W (CommonLogCategories.Connection).Invoke (PSLog.Format ("Current scene is null, not displaying Reconnect Popup"));
                return;
            }

            if (currentScene.IsPopupOpen<PopupGeneric> (RECONNECTING_POPUP_TAG)) {
                PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format("Reconnect Popup already open"));
                return;
            }

            currentScene.OpenPopup<PopupGeneric> (p => {
				// The system-popup layer and AlwaysOnTop keep it above other popups.
				p.gameObject.SetSortingLayerRecursively ("System popups");
				p.AlwaysOnTop = true;
				// Set by every button handler. It lets OnPreDestroy tell a button choice apart
				// from any other way the popup was destroyed.
				var actionTaken = false;

                // Any loading overlay is closed once this popup opens.
                p.OnOpen += (_) => {
                    currentScene.CloseLoading ();
                };
                // Reopens the popup two seconds later with the same retry only if no button was
                // pressed and the connection has no running job and is not ready. Any exception
                // here is swallowed.
                p.OnPreDestroy += (_) => {
                    try {
                        var c = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection;
                        if (!actionTaken && !c.HasRunningJob () && !c.IsConnectionReady ()) {
                            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.WaitForSecondsAndExec (2f, () => ShowReconnectPopup (retry));
                        }
                    } catch { }
                };
                p.Init (
                    Locales.Instance.Get ("PopupGeneric.ConnectionLostTitle"),
                    Locales.Instance.Get ("PopupGeneric.ConnectionLostDesc"),
                    1,
                    "Generic.Reconnect"
                );

                // actionTaken is set before Close so OnPreDestroy does not schedule another popup.
                // A null retry falls back to Connection.Retry.
                p.buttonAccept.OnTouched = ( _ ) => {
					actionTaken = true;
                    if (retry != null) {
                        retry ();
                    } else {
                        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.Retry ();
                    }
                    p.Close ();
                };

                Scene scene = GameController.GetCurrentScene ();
                // On an entry scene the close button is hidden and cancel gets no handler here.
                // Elsewhere, cancel disconnects to login and clears the token, while close
                // disconnects to login and keeps it.
                if (scene && scene.IsEntry) {
                    p.buttonClose.SetActive(false);
                } else {
                    p.buttonCancel.OnTouched = ( _ ) => {
						actionTaken = true;
                        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin | DisconnectionFlag.ClearToken);
                        p.Close ();
                    };
                    p.buttonClose.OnTouched = ( _ ) => {
						actionTaken = true;
                        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin);
                        p.Close ();
                    };
                }
            }, null, RECONNECTING_POPUP_TAG);
        }

        /// <summary>
        /// Falls back to "LoginScene" when the setting is null or empty.
        /// </summary>
        private static string GetLoginSceneName () {
            var loginSceneName = ProjectSettings.GetInstance ().SceneSettings.LoginSceneName;
            return string.IsNullOrEmpty (loginSceneName) ? "LoginScene" : loginSceneName;
        }

        /// <summary>
        /// Outside the login scene, sets the error and travels to login. On the login scene, it
        /// only sets the error, passing true instead of false as the last argument.
        /// </summary>
        static void GoToLoginAndError (string key) {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map (s => {
                if (!s.IsLogin) {
                    s.SetFrontendError (Locales.Instance.Get (key), -1, false, false);
                    s.TravelToScene (GetLoginSceneName (), null);
                } else {
                    s.SetFrontendError (Locales.Instance.Get (key), -1, false, true);
                }
            });
        }

        /// <summary>
        /// Closes the tagged loading popup, any maintenance popup and the reconnect popup in one
        /// pass.
        /// </summary>
        static void CloseLoadingPopups () {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map (delegate (Scene s) {
                s.CloseLoading (LOADING_POPUP_TAG);
                s.ClosePopup<PopupMaintenance> ();
                s.ClosePopup<PopupGeneric>(RECONNECTING_POPUP_TAG);
            });
        }

        /// <summary>
        /// Does nothing on the login scene or during scene travel. Each known job type maps to its
        /// own loading text key; other job types show nothing.
        /// </summary>
        public static void OpenLoadingPopup(TalsavikConnection.JobType jobType) {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map(s => {
                if (s.IsLogin || Traveler.IsTraveling) {
                    return;
                }

                switch (jobType) {
                    case TalsavikConnection.JobType.Connect:
                        s.ShowLoading("PopupLoading.connecting", LOADING_POPUP_TAG);
                        break;
                    case TalsavikConnection.JobType.QuickReconnect:
                        s.ShowLoading("PopupLoading.reconnecting", LOADING_POPUP_TAG);
                        break;
                    case TalsavikConnection.JobType.MigrateHost:
                        s.ShowLoading("PopupLoading.migrating", LOADING_POPUP_TAG);
                        break;
                    case TalsavikConnection.JobType.Disconnect:
                    case TalsavikConnection.JobType.SfsDisconnect:
                        s.ShowLoading("PopupLoading.loading", LOADING_POPUP_TAG);
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Closes these popups whatever job type just ended.
        /// </summary>
        public static void JobFinished () {
            CloseLoadingPopups ();
        }

        /// <summary>
        /// Codes map as follows: 0 asks for an update, and 1 to 3 offer a reconnect. 4 and 11 show
        /// the banned message, 5 and 7 show server full, and 6 shows already logged in. Any other
        /// value, such as 9 or a negative code, shows "PSLoginError.error3".
        /// </summary>
        public static void NotifySFSLoginError (short errorCode) {
            switch (errorCode) {
                case 0:
                    NotifyOldVersion ();
                    break;
                case 1:
                case 2:
                case 3:
                    NotifyNetworkError ();
                    break;
                case 4:
                    GoToLoginAndError ("LoginScene.Banned");
                    break;
                case 5:
                    GoToLoginAndError ("LoginScene.ServerFull");
                    break;
                case 6:
                    GoToLoginAndError ("LoginScene.AlreadyLoggedIn");
                    break;
                case 7:
                    GoToLoginAndError ("LoginScene.ServerFull");
                    break;
                case 11:
                    GoToLoginAndError ("LoginScene.Banned");
                    break;
                default:
                    GoToLoginAndError ("PSLoginError.error3");
                    break;
            }
        }

        public static void NotifyNetworkError(Action retry = null) {
            PSLog.E (CommonLogCategories.Connection).Invoke (PSLog.Format ("Network error"));
            // A null retry is replaced by a delegate bound to the Connection instance current at
            // call time.
            ShowReconnectPopup (retry == null ? new Action (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.Retry) : retry);
        }

        public static void NotifyMaintenance () {
            // Loading popups are closed before the maintenance popup opens; its retry calls
            // Connection.Retry.
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map (s => {
                CloseLoadingPopups ();
                s.OpenPopup<PopupMaintenance> (p => p.Init (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.Retry));
            });
        }

        /// <summary>
        /// Each platform-specific notifier clears that platform's stored token or session before
        /// sending the player to login with its error key.
        /// </summary>
        public static void NotifyFacebookError () {
            FacebookAuthentication.DestroyToken ();
            GoToLoginAndError ("LoginScene.FacebookError");
        }

        public static void NotifyAccountKitError () {
            AccountKitAuthentication.ClearToken ();
            GoToLoginAndError ("PSLoginError.error1");
        }

        public static void NotifyGooglePlusError () {
            GPlusAuthentication.Disconnect ();
            GoToLoginAndError ("LoginScene.GooglePlusError");
        }

        public static void NotifyTalsavikAuthError () {
            TalsavikAuthentication.ClearToken ();
            GoToLoginAndError ("PSLoginError.error1");
        }

        /// <summary>
        /// Checks maintenance status first. A null status is handled as a network error with
        /// reconnect; otherwise the login type picks which platform error to show. Login types not
        /// listed produce no UI.
        /// </summary>
        public static void NotifyPlatformAuthFailed(TalsavikConnection.LoginType loginType) {
            TalsavikConnection.Req.RequestMaintenanceStatus ((maintenance) => {
                if (maintenance == null) {
                    NotifyNetworkError ();
                } else {
                    switch (loginType) {
                        case TalsavikConnection.LoginType.Facebook:
                            NotifyFacebookError ();
                            break;
                        case TalsavikConnection.LoginType.AccountKit:
                            NotifyAccountKitError ();
                            break;
                        case TalsavikConnection.LoginType.GooglePlus:
                            NotifyGooglePlusError ();
                            break;
                        case TalsavikConnection.LoginType.TalsaVik:
                            NotifyTalsavikAuthError ();
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Token errors and PlatformError go through the maintenance check in
        /// NotifyPlatformAuthFailed. Account and data errors go to login with the error's own
        /// locale key. ParseError and Unknown offer a reconnect. Error codes not listed produce no
        /// UI.
        /// </summary>
        public static void NotifyCredentialsFailed(TalsavikConnection.LoginType loginType, TalsavikCredentials.Error error) {
            switch (error.ErrorCode) {
                case TalsavikCredentials.ErrorCode.ExpiredToken:
                case TalsavikCredentials.ErrorCode.InvalidToken:
                    NotifyPlatformAuthFailed (loginType);
                    break;
                case TalsavikCredentials.ErrorCode.Maintenance:
                    NotifyMaintenance ();
                    break;
                case TalsavikCredentials.ErrorCode.UserCreationError:
                case TalsavikCredentials.ErrorCode.ExternalApiError:
                case TalsavikCredentials.ErrorCode.InvalidUserPassword:
                case TalsavikCredentials.ErrorCode.InvalidSession:
                case TalsavikCredentials.ErrorCode.RepeatedEmail:
                case TalsavikCredentials.ErrorCode.InvalidRegistrationData:
                case TalsavikCredentials.ErrorCode.AlreadyLogged:
                    GoToLoginAndError (error.GetLocaleKey ());
                    break;
                case TalsavikCredentials.ErrorCode.HTTPError:
                    string errorStr = error.ErrorMessage;
                    // Any three-digit run beginning with 5, or ECONNREFUSED, counts as
                    // maintenance. For example, "503 Service Unavailable" opens maintenance, while
                    // "404 Not Found" opens the reconnect popup.
                    if (System.Text.RegularExpressions.Regex.IsMatch (errorStr, @"5\d\d") || errorStr.Contains ("ECONNREFUSED")) {
                        NotifyMaintenance ();
                    } else {
                        NotifyNetworkError ();
                    }
                    break;
                case TalsavikCredentials.ErrorCode.PlatformError:
                    NotifyPlatformAuthFailed (loginType);
                    break;
                case TalsavikCredentials.ErrorCode.ParseError:
                case TalsavikCredentials.ErrorCode.Unknown:
                    NotifyNetworkError ();
                    break;
            }
        }

        public static void NotifyConfigurationFailed (TalsavikConfiguration.Maintenance? maintenance) {
            // A non-null maintenance value shows the maintenance popup; null offers a reconnect.
            if (maintenance != null) {
                NotifyMaintenance ();
            } else {
                NotifyNetworkError ();
            }
        }

        public static void NotifyConnectionLost () {
            // Passes no retry, so the accept button falls back to Connection.Retry.
            ShowReconnectPopup ();
        }

        public static void NotifyOldVersion () {
            // Loading popups are closed before the update-version popup opens.
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map (s => {
                CloseLoadingPopups ();
                s.OpenPopup<PopupUpdateVersion> (x => x.Init ());
            });
        }
    }
}
