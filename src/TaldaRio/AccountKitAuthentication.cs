/*
 * Obtains Talsavik credentials. It first checks a token stored in the player preferences and drops
 * that token if it is rejected. Otherwise the player signs in through Account Kit by e-mail or
 * phone, and the returned authorization code is exchanged with the game host for credentials. The
 * host's answer is handled by TalsavikAuthentication.Answer under the same preference key that
 * Status and ClearToken use.
 */
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;
using Facebook.AccountKit;
using UnityEngine;

namespace TaldaRio {
    public static class AccountKitAuthentication {
        private const string TOKEN_KEY = "accountkit.talsavikToken";

        public static void Status (Action<bool> ready) {
            TalsavikAuthentication.Status (TOKEN_KEY, ready);
        }

        public static void ClearToken () {
            PlayerPrefs.DeleteKey (TOKEN_KEY);
        }

        // Signs in with the stored token, else through Account Kit with the e-mail or phone ("CC-number") PopupLogin/PopupSignUp saved.
        public static void RequestCredentials (Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            string talsavikToken = PlayerPrefs.GetString (TOKEN_KEY, string.Empty);
            if (!string.IsNullOrEmpty (talsavikToken)) {
                // On a rejected token the key is cleared before retrying, so the retry finds no
                // token and goes to Account Kit instead of checking the same token again.
                BaseAuthentication.TalsavikTokenStatus (talsavikToken, onSuccess, error => {
                    ClearToken ();
                    RequestCredentials (onSuccess, onError);
                });
                return;
            }

            Action<AccountKitLoginResult> onLogin = result => {
                if (result.Cancelled) {
                    onError (TalsavikCredentials.Error.Cancelled ("Account Kit login cancelled"));
                } else {
                    ExchangeCode (result.AuthorizationCode, onSuccess, onError);
                }
            };

            string emailOrPhone = PlayerPrefs.GetString ("savedEmailOrPhone", string.Empty);
            PSLog.L (CommonLogCategories.AccountKitAuth).Invoke (PSLog.Format ("Account Kit login: {0}", emailOrPhone));
            if (PlayerPrefs.GetInt ("savedIsPhone", 0) == 1) {
                // A phone is stored as "CC-number", and splitting at the first dash only gives the
                // code and the number, e.g. "1-5550100" gives "1" and "5550100". Without a dash,
                // both arguments are the whole string.
                string[] phone = emailOrPhone.Split (new[] { '-' }, 2);
                AccountKitLogin.LoginWithPhone (phone[0], phone[phone.Length - 1], onLogin);
            } else {
                AccountKitLogin.LoginWithEmail (emailOrPhone, onLogin);
            }
        }

        private static void ExchangeCode (string code, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            string uriBase = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            // The code is escaped because it becomes a path segment of the URL.
            string uri = string.Format ("{0}/accountkit/game/code/{1}/", uriBase, Uri.EscapeDataString (code));
            uri = BaseAuthentication.ExtraParams.AddToUrl (uri);
            // A username saved at sign-up adds username and gender to the query. Gender is FEMALE
            // only when savedMale is stored and is not 1.
            if (PlayerPrefs.HasKey ("savedUsername")) {
                uri = uri.BuildURL (new Dictionary<string, string> {
                    { "username", PlayerPrefs.GetString ("savedUsername") },
                    { "gender", PlayerPrefs.GetInt ("savedMale", 1) == 1 ? "MALE" : "FEMALE" }
                });
            }
            BaseAuthentication.LogSecret (CommonLogCategories.AccountKitAuth, "Credentials", uri);
            PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance ().Get (uri, response => TalsavikAuthentication.Answer (TOKEN_KEY, response, onSuccess, onError), GameController.PS_WWW_TIMEOUT);
        }
    }
}
