/*
 * Asks the game host whether a talsavik token is still valid and turns the reply into credentials
 * or a credentials error. The request URL is built from the configured host, game name and
 * environment, then the shared extra parameters, then the token. The result comes back through
 * callbacks. ExtraParams collects the device, locale and deep-link fields that other
 * authentication code adds to URLs and form data. It also holds server login parameters that are
 * copied into SmartFox parameter objects.
 */
using TaldaRio;
using TaldaRio.Connection;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;
using System.Security;
namespace TaldaRio {
    public static class BaseAuthentication {
        /// <summary>
        /// A null token is sent as an empty string. An HTTP failure is reported as an HTTPError.
        /// Otherwise the parsed result is matched, so exactly one of onError or onSuccess runs from
        /// the response callback.
        /// </summary>
        public static void TalsavikTokenStatus (string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            string uriBase = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            string uri = string.Format ("{0}/api/platform/status/{1}/{2}", uriBase, ExtraParams.GameName, ExtraParams.Environment);
            Dictionary<string, string> urlParams = new Dictionary<string, string> {
                { "talsavikToken", talsavikToken ?? string.Empty }
            };
            // The extra parameters are added before talsavikToken, so the token is appended last.
            uri = ExtraParams.AddToUrl (uri).BuildURL (urlParams);
            // The URL carries the token, so it goes through LogSecret instead of a plain log call.
            LogSecret (CommonLogCategories.Auth, "Talsavik token status credentials", uri);

            PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance ().Get (uri, (response) => {
                if (response.HasError) {
                    onError (TalsavikCredentials.Error.HTTPError (response.Error));
                } else {
                    TalsavikCredentials.Parse (response.Data).Match (onError, onSuccess);
                }
            }, GameController.PS_WWW_TIMEOUT);

        }

        /// <summary>
        /// The message is built lazily through a delegate. The appended value shows up only when
        /// the AuthSecret category is enabled; otherwise it is written as "&lt;hidden&gt;",
        /// whatever category logCat is.
        /// </summary>
        public static void LogSecret(Enum logCat, string str, object toAppend) {
            PSLog.L (logCat).Invoke (PSLog.Format (logCat, "{0}, secret:{1}", () => new object[] {
                str,
                PSLog.IsEnabled(CommonLogCategories.AuthSecret) ? toAppend : "<hidden>"
            }));
        }

        public static class ExtraParams {
            public static string Device {
                get {
                    return ProjectSettings.GetPlatformLabel ();
                }
            }
            public static string Environment {
                get {
                    return ProjectSettings.GetPlatformLabel ();
                }
            }
            public static string GameName {
                get {
                    return ProjectSettings.GetGameName ();
                }
            }
            public static string GameVersion {
                get {
                    return ProjectSettings.GetGameVersion ().ToString ();
                }
            }
            public static string Locale {
                get {
                    return Locales.Instance.LocaleCode;
                }
            }
            /// <summary>
            /// Built anew on every read, so locale or deep-link changes show up in the next
            /// request. brand and psAffiliate are added only when a deep link exists and that field
            /// is non-null.
            /// </summary>
            public static Dictionary<string, string> Dict {
                get {

                    Dictionary<string, string> extraParams = new Dictionary<string, string> {
                        { "device", Device },
                        { "environment", Environment },
                        { "gameName", GameName },
                        { "gameVersion", GameVersion },
                        { "locale", Locale }
                    };

                    var dl = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentDeepLink;
                    if (dl != null) {
                        if (dl.Brand != null) {
                            extraParams.Add ("brand", dl.Brand);
                        }

                        if (dl.Affiliate != null) {
                            extraParams.Add ("psAffiliate", dl.Affiliate);
                        }
                    }

                    return extraParams;
                }
            }
            /// <summary>
            /// Stays null until something assigns it. While it is null, AddServerParams adds
            /// nothing.
            /// </summary>
            public static ISFSObject ServerLoginParams {
                get;
                set;
            }

            public static string AddToUrl (string url) {
                return url.BuildURL (Dict);
            }

            /// <summary>
            /// Works on a copy, so the caller's dictionary is left unchanged. Extra parameters
            /// overwrite keys of the same name: a caller "locale" entry is replaced by the current
            /// Locale.
            /// </summary>
            public static Dictionary<string, string> AddToFormData (Dictionary<string, string> formData) {
                Dictionary<string, string> result = new Dictionary<string, string> (formData);

                foreach (var kvp in Dict) {
                    result[kvp.Key] = kvp.Value;
                }

                return result;
            }

            /// <summary>
            /// Copies every key of the stored login parameters into the given object with its
            /// stored data.
            /// </summary>
            public static void AddServerParams (SFSObject parameters) {
                if (ServerLoginParams != null) {
                    foreach (var key in ServerLoginParams.GetKeys ()) {
                        parameters.Put (key, ServerLoginParams.GetData (key));
                    }
                }
            }
        }
    }
}
