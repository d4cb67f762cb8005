/*
 * Signs the player in through Google: a token kept in PlayerPrefs is checked first, and if it is
 * absent or rejected, sign-in runs through Google Sign-In, whose auth code the game host exchanges
 * over HTTP. Status and Disconnect work on the same stored key.
 */
using System;
using Google;
using UnityEngine;

namespace TaldaRio {
    public static class GPlusAuthentication {
        private const string TOKEN_KEY = "gplus.talsavikToken";

        public static void Status (Action<bool> ready) {
            TalsavikAuthentication.Status (TOKEN_KEY, ready);
        }

        public static void Disconnect () {
            PlayerPrefs.DeleteKey (TOKEN_KEY);
            GoogleSignIn.DefaultInstance.Disconnect ();
        }

        // Signs in with the stored token, else through Google Sign-In, whose server auth code the game host exchanges.
        public static void RequestCredentials (Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            string talsavikToken = PlayerPrefs.GetString (TOKEN_KEY, string.Empty);
            if (!string.IsNullOrEmpty (talsavikToken)) {
                // The rejected token is deleted before the recursive call, so the retry finds none
                // and goes on to Google Sign-In instead of looping.
                BaseAuthentication.TalsavikTokenStatus (talsavikToken, onSuccess, error => {
                    PlayerPrefs.DeleteKey (TOKEN_KEY);
                    RequestCredentials (onSuccess, onError);
                });
                return;
            }

            GoogleSignIn.DefaultInstance.SignIn (user => {
                PSLog.L (CommonLogCategories.Auth).Invoke (PSLog.Format ("Google+ signed in: {0}", user.Email));
                string uriBase = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
                // The auth code is escaped because it becomes a URL path segment.
                string uri = string.Format ("{0}/gplus/game/code/{1}/", uriBase, Uri.EscapeDataString (user.AuthCode));
                uri = BaseAuthentication.ExtraParams.AddToUrl (uri);
                BaseAuthentication.LogSecret (CommonLogCategories.Auth, "Credentials", uri);
                PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance ().Get (uri, response => TalsavikAuthentication.Answer (TOKEN_KEY, response, onSuccess, onError), GameController.PS_WWW_TIMEOUT);
            });
        }
    }
}
