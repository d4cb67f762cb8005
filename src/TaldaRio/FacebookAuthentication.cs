/*
 * Gets a usable Facebook access token and exchanges it with the game host for credentials. The
 * steps are: initialize the SDK if needed, then reuse the current login or log in. A returned
 * token must stay valid for more than five minutes; otherwise it is refreshed. The credentials
 * request puts the token and an expiration value in the URL. If the first HTTP attempt fails, the
 * token is refreshed and the request is retried once before the error is reported.
 */
using TaldaRio;
using TaldaRio.Connection;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace TaldaRio {
    public static class FacebookAuthentication {
        /// <summary>
        /// Requires both an initialized SDK and a logged-in user; DestroyToken logs out only then.
        /// </summary>
        public static bool IsFacebookReady() {
            return FacebookController.IsInitialized && FacebookController.IsLoggedIn;
        }

        public static void DestroyToken () {
            if (IsFacebookReady ()) {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Logout ();
            }
        }

        /// <summary>
        /// Calls back true at once if already initialized. Otherwise it initializes with the
        /// configured app id and checks IsInitialized again, calling back false if that check still
        /// fails.
        /// </summary>
        public static void WithInitializedSDK (Action<bool> callback) {
            if (FacebookController.IsInitialized) {
                callback (true);
            } else {
                PSLog.L (CommonLogCategories.FacebookAuth).Invoke (PSLog.Format ("Initializing facebook"));
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Init (() => {
                    if (FacebookController.IsInitialized) {
                        callback (true);
                    } else {
                        PSLog.E (CommonLogCategories.FacebookAuth).Invoke (PSLog.Format ("Error initializing the facebook SDK"));
                        callback (false);
                    }
                }, PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FacebookAppId);
            }
        }

        /// <summary>
        /// Checks run in order: cancellation first, then a missing token, then expiry. For example,
        /// a login token expiring in three minutes triggers a refresh. A refresh result that is
        /// still short-lived ends in a PlatformError instead of another refresh.
        /// </summary>
        private static void ValidateTokenResult (AccessToken newToken, IResult fbresult, Action<AccessToken> onSuccess, Action<TalsavikCredentials.Error> onError) {
            PSLog.L (CommonLogCategories.FacebookAuth).Invoke (PSLog.Format ("Validating facebook token result."));
            if (fbresult.Cancelled) {
                onError (TalsavikCredentials.Error.Cancelled ("Login cancelled"));
            } else if (newToken != null) {
                PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Token expiration time: {0}", newToken.ExpirationTime));

                if (newToken.ExpirationTime > DateTime.UtcNow + 5.Minutes() ) {
                    onSuccess(newToken);
                } else if (!(fbresult is IAccessTokenRefreshResult)) {
                    TryRefreshToken(onSuccess, onError);
                } else {
                    onError(TalsavikCredentials.Error.PlatformError(fbresult.Error));
                }
            } else {
                onError (TalsavikCredentials.Error.PlatformError (fbresult.Error));
            }
        }

        /// <summary>
        /// The refresh result goes back through ValidateTokenResult. Whether it is an
        /// IAccessTokenRefreshResult decides if a short-lived token may be refreshed again.
        /// </summary>
        private static void TryRefreshToken (Action<AccessToken> onSuccess, Action<TalsavikCredentials.Error> onError) {
            PSLog.L (CommonLogCategories.FacebookAuth).Invoke (PSLog.Format ("Refreshing the facebook token"));
            FBWrapper.RefreshCurrentAccessToken (fbresult => {
                ValidateTokenResult (fbresult.AccessToken, fbresult, onSuccess, onError);
            });
        }

        /// <summary>
        /// A failed SDK initialization ends in a PlatformError. A logged-in user must have a token
        /// before app info is requested. Success still passes the current token even when app info
        /// fails. A user who is not logged in logs in with the configured permissions, and that
        /// result is validated.
        /// </summary>
        public static void WithLoggedInAccount (Action<AccessToken> onSuccess, Action<TalsavikCredentials.Error> onError) {
            WithInitializedSDK (ok => {
                if (!ok) {
                    onError (TalsavikCredentials.Error.PlatformError ("Error initializing the facebook SDK"));
                    return;
                }

                if (FacebookController.IsLoggedIn) {
                    WithValidAccessToken (tokenOk => {
                        if (tokenOk) {
                            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.RequestFacebookAppInfo(infoOk => {
                                if(!infoOk) {
                                    PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Couldn't get app info. Some functionality won't be working as expected."));
                                }

                                onSuccess(AccessToken.CurrentAccessToken);
                            });                           
                        } else {
                            PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Couldn't get a valid access token."));
                            PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Couldn't get app info. Some functionality won't be working as expected."));

                            onError(TalsavikCredentials.Error.PlatformError("Couldn't get a valid access token."));
                        }
                    });
                } else {
                    PSLog.L (CommonLogCategories.FacebookAuth).Invoke (PSLog.Format ("Logging into facebook"));
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Login (
                        ProjectSettings.GetInstance ().FacebookSettings.LoginPermissions,
                        true,
                        fbresult => {
                            ValidateTokenResult (fbresult.AccessToken, fbresult, onSuccess, onError);
                        }
                    );
                }
            });
        }

        /// <summary>
        /// Reports true immediately when a token string exists. Only an empty or null string leads
        /// to a refresh, whose outcome becomes the callback value.
        /// </summary>
        private static void WithValidAccessToken (Action<bool> Callback) {
            if (string.IsNullOrEmpty (FacebookController.AccessToken)) {
                TryRefreshToken (token => Callback (true), error => Callback (false));
            } else {
                Callback (true);
            }
        }

        /// <summary>
        /// This overload sends no talsavikToken; MatchFacebookAccount adds one to the same request.
        /// </summary>
        public static void RequestCredentials (AccessToken token, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            RequestCredentials (token, (string)null, onSuccess, onError);
        }

        public static void MatchFacebookAccount (AccessToken token, string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            RequestCredentials (token, talsavikToken, onSuccess, onError);
        }

        /// <summary>
        /// refreshed marks the single retry. The first HTTP failure refreshes the token and calls
        /// this method again with refreshed true. A second failure is reported as HTTPError, and a
        /// failed refresh forwards its own error.
        /// </summary>
        private static void RequestCredentials (AccessToken token, string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError, bool refreshed = false) {
            string uriBase = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            DateTime tokenExpirationDate = token.ExpirationTime;
            PSLog.L (CommonLogCategories.FacebookAuth).Invoke (PSLog.Format ("Token expiration date: {0}", tokenExpirationDate));
            // A token whose expiration year is 9999 sends long.MaxValue. Any other expiration has
            // one year added and goes through GetStraightOuttaComptom.
            long comptomExpirationDate = tokenExpirationDate.Year == 9999 ? long.MaxValue : TimeUtils.GetStraightOuttaComptom (tokenExpirationDate.AddYears (1));
            string uri = string.Format ("{0}/facebook/game/token/{1}/{2}/?appId={3}", uriBase, token.TokenString, comptomExpirationDate, FacebookController.AppId);
            // Extra parameters are added first; the optional talsavikToken comes after them.
            uri = BaseAuthentication.ExtraParams.AddToUrl (uri);
            if (!string.IsNullOrEmpty (talsavikToken)) {
                Dictionary<string, string> urlParams = new Dictionary<string, string> {
                    { "talsavikToken", talsavikToken }
                };
                uri = uri.BuildURL (urlParams);
            }
            // The URL holds the access token, so only LogSecret may print it in full.
            BaseAuthentication.LogSecret(CommonLogCategories.FacebookAuth, "Credentials", uri);
            PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance ().Get (uri, (response) => {
                if (response.HasError && refreshed) {
                    onError (TalsavikCredentials.Error.HTTPError (response.Error));
                } else if (response.HasError) {
                    TryRefreshToken (newToken => RequestCredentials (newToken, talsavikToken, onSuccess, onError, true), credentialsError => onError (credentialsError));
                } else {
                    TalsavikCredentials.Parse (response.Data).Match ((error) => {
                        onError (error);
                    }, (credentials) => {
                        onSuccess (credentials);
                    });
                }
            }, GameController.PS_WWW_TIMEOUT);
        }
    }
}
