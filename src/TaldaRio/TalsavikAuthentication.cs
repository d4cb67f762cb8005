using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// Talsavik accounts (e-mail and password): the token the backend gives on login or sign-up is kept for the next start.
    /// </summary>
    public static class TalsavikAuthentication {
        private const string TOKEN_KEY = "talsavik.talsavikToken";

        public static void Status (Action<bool> ready) {
            Status (TOKEN_KEY, ready);
        }

        // Whether the talsavik token kept under the key still signs in (the other accounts keep theirs too); while the backend
        // can't be reached it may, so the sign-in runs and ConnectionUI tells why.
        internal static void Status (string tokenKey, Action<bool> ready) {
            string talsavikToken = PlayerPrefs.GetString (tokenKey, string.Empty);
            if (string.IsNullOrEmpty (talsavikToken)) {
                ready (false);
            } else {
                // A refused token gives false, but stays stored.
                BaseAuthentication.TalsavikTokenStatus (talsavikToken, credentials => ready (true), error => ready (error.ErrorCode == TalsavikCredentials.ErrorCode.HTTPError));
            }
        }

        // The backend's answer to a sign-in: the credentials, whose token is kept under the key for the next start, or the error.
        internal static void Answer (string tokenKey, HTTPClient.ResponseData response, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            // Network and HTTP failures become HTTPError, which Status counts as ready.
            if (response.HasError) {
                onError (TalsavikCredentials.Error.HTTPError (response.Error));
            } else {
                // The token is stored before onSuccess, so the handler finds it kept. The key
                // picks which account's slot.
                TalsavikCredentials.Parse (response.Data).Match (onError, credentials => {
                    PlayerPrefs.SetString (tokenKey, credentials.TalsavikToken);
                    onSuccess (credentials);
                });
            }
        }

        public static void ClearToken () {
            PlayerPrefs.DeleteKey (TOKEN_KEY);
        }

        public static void RequestCredentials (Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            // Sends the stored token even when none is kept. A refused token goes straight to
            // onError and stays stored, unlike the Account Kit and Google paths.
            BaseAuthentication.TalsavikTokenStatus (PlayerPrefs.GetString (TOKEN_KEY, string.Empty), onSuccess, onError);
        }

        public static void Login (string email, string password, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            SendAccountForm ("login", new Dictionary<string, string> {
                { "email", email },
                { "password", password }
            }, onSuccess, onError);
        }

        public static void Register (string email, string username, string password, string gender, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            SendAccountForm ("register", new Dictionary<string, string> {
                { "email", email },
                { "username", username },
                { "password", password },
                { "gender", gender }
            }, onSuccess, onError);
        }

        private static void SendAccountForm (string action, Dictionary<string, string> formData, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            string uriBase = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            // For example "{host}/api/platform/login/{game}/{environment}". GameName and
            // Environment are not escaped.
            string uri = string.Format ("{0}/api/platform/{1}/{2}/{3}", uriBase, action, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Environment);
            // Only the e-mail is logged, never the password. Both forms carry "email", which this
            // lookup needs.
            PSLog.L (CommonLogCategories.Auth).Invoke (PSLog.Format ("Talsavik {0}: {1}", action, formData["email"]));
            // The extra params go into the form body here, not into the URL as for the other
            // accounts.
            HTTPClient.SendFormStatic (uri, BaseAuthentication.ExtraParams.AddToFormData (formData), response => Answer (TOKEN_KEY, response, onSuccess, onError), null, GameController.PS_WWW_TIMEOUT);
        }
    }
}
