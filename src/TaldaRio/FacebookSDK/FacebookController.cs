/*
 * Wraps the Facebook SDK for the game: it initialises the SDK, logs the player in with read or
 * publish scopes, sends Graph API requests and posts shares, scores, achievements and invitations.
 * After Init, the SDK's init callback activates the app and resolves any app link into the static
 * DeepLink and DeepLinkArgs. Resuming the app or shutting the SDK down re-checks for a new link.
 * Login always asks for the app info afterwards, which fills the static Namespace; the feed
 * posting methods do nothing while it is empty. Permission checks chain together: CheckScopeAndRun
 * checks the granted scopes, can first show a remember-my-choice dialog, logs in for the missing
 * scopes and checks them again before running the action. The static posting helpers reach the
 * live instance through GameController's FBController.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

using SimpleJson = TaldaRio.FacebookSDK.MiniJSON.Json;
using TaldaRio.Helpers.CrossPlatform;
using TaldaRio.Analytics;
using TaldaRio.Extensions;

namespace TaldaRio.FacebookSDK
{
    public class FacebookController : MonoBehaviour
    {
        #region Events
        public delegate void PlayerLoggedInFacebookEventHandler ();
        private PlayerLoggedInFacebookEventHandler playerLoggedInFB;
        /// <summary>
        /// Subscribers are added and removed under a lock on this instance, while OnLoggedIn reads
        /// the backing delegate directly to raise it.
        /// </summary>
        public event PlayerLoggedInFacebookEventHandler PlayerHasLoggedInFacebook {
            add {
                lock (this) {
                    playerLoggedInFB += value;
                }
            }
            remove {
                lock (this) {
                    playerLoggedInFB -= value;
                }
            }
        }

        public delegate void OnDeepLinkChangedDelegate(Uri old, Uri newLink);

        /// <summary>
        /// Static event, so handlers are shared by every controller instance; it is declared here
        /// but not raised anywhere in this class.
        /// </summary>
        public static event OnDeepLinkChangedDelegate OnDeepLinkChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Filled by RequestFacebookAppInfo from the app's Graph "namespace" field. PostFeed,
        /// PostFeedWithoutCustomPopup, PostOpenGraphStory, PostFeedWithPermission and FeedShare do
        /// nothing while it is null or empty.
        /// </summary>
        public static string Namespace { get; private set; }
        /// <summary>
        /// Set by Init when it first runs. ShareStandard and the logo URLs built by the posting
        /// helpers read it.
        /// </summary>
        public static string GameName { get; private set; }
        public static bool IsInitialized { get { return FBWrapper.IsInitialized; } }
        public static bool IsLoggedIn { get { return FBWrapper.IsLoggedIn; } }
        public static string AppId { get { return ProjectSettings.GetFacebookAppId(); } }
        public static string UserId { get { return FBWrapper.UserId; } }
        public static string AccessToken { get { return FBWrapper.TokenString; } }
        /// <summary>
        /// Built from the redirect location that the app link resolves to. If building the Uri
        /// throws, it keeps its previous value.
        /// </summary>
        public static Uri DeepLink { get; private set; }
        /// <summary>
        /// Query arguments of the current deep link. ClearDeepLinkData nulls this but leaves
        /// DeepLink as it is.
        /// </summary>
        public static Dictionary<string, string> DeepLinkArgs { get; private set; }
        #endregion

        #region Permission Scopes
        public const string GAME_CONF_FB_PROP = "game.conf.fb";
        /// <summary>
        /// With the key from GetPermissionsKey this gives config keys such as
        /// "game.conf.fb.permissions.read.scope" or "game.conf.fb.permissions.publish.scope".
        /// </summary>
        public const string GAME_CONF_FB_PERM_SCOPE_PROP = GAME_CONF_FB_PROP + ".permissions.{0}.scope";
        public const string GAME_CONF_FB_PERM_ENABLE_PROP = GAME_CONF_FB_PROP + ".permissions.{0}.enable";

        public const string PERM_KEY_READ = "read";
        public const string PERM_KEY_PUBLISH = "publish";

        /// <summary>
        /// Maps the read flag to the key segment used in the two config property formats: true
        /// gives "read", false gives "publish".
        /// </summary>
        public static string GetPermissionsKey(bool read)
        {
            return (read ? PERM_KEY_READ : PERM_KEY_PUBLISH);
        }

        /// <summary>
        /// Reads the configured comma-separated scope string. For example, read=true looks up the
        /// global string "game.conf.fb.permissions.read.scope".
        /// </summary>
        public static string GetPermissionsScope(bool read)
        {
            return GameController.GetGlobalString(string.Format(GAME_CONF_FB_PERM_SCOPE_PROP, GetPermissionsKey(read)));
        }

        /// <summary>
        /// Reads the global flag "game.conf.fb.permissions.{read|publish}.enable" that matches the
        /// read argument.
        /// </summary>
        public static bool ArePermissionsEnabled(bool read)
        {
            return GameController.GetGlobalFlag(string.Format(GAME_CONF_FB_PERM_ENABLE_PROP, GetPermissionsKey(read)));
        }
        #endregion

        #region Initializer
        string graphAPIVersion;
        /// <summary>
        /// Static record of the last app link taken up by ParseDeepLink. A link equal to it is
        /// skipped, so resuming the app with the same link does not reconnect again.
        /// </summary>
        static Uri lastAppLink;

        /// <summary>
        /// On a second call, once the SDK is already initialised, it only activates the app and
        /// returns. onComplete is not invoked on that path.
        /// </summary>
        public void Init(System.Action onComplete, string appId, string authResponse = null)
        {
            if (IsInitialized) {
                FBWrapper.ActivateApp();
                return;
            }

            GameName = ProjectSettings.GetGameName();
            // The Graph API version is set on the wrapper before FBWrapper.Init, so the SDK starts
            // with the version from the project settings.
            FBWrapper.GraphApiVersion = ProjectSettings.GetFacebookGraphAPIVersion();
            FBWrapper.Init(appId, channelUrl: null, Cookie: FBSettingsWrapper.Cookie, Logging: FBSettingsWrapper.Logging, Status: FBSettingsWrapper.Status, Xfbml: FBSettingsWrapper.Xfbml, FrictionlessRequests: FBSettingsWrapper.FrictionlessRequests,
                authResponse: authResponse, locale: Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCultureCode, hideUnityDelegate: delegate(bool hide) { }, initDelegate: ()=>
                {
                    // This runs inside the SDK's init callback, so the registration happens after
                    // init finishes, whether init worked or not.
                    PersistentSingleton<Logger, ReuseGameObject>.Instance.RegisterCallback();

                    if (IsInitialized) {
                        FBWrapper.ActivateApp();
                        // onComplete is passed on and is called only after the deep link has been
                        // handled, or straight away when there is no new link.
                        ParseDeepLink(onComplete);
                    } else {
                        onComplete();
                    }
                },
                onShutdownDelegate: ()=>
                {
                    // With a null continuation, a newly found link ends in a GameClient reconnect
                    // rather than a callback.
                    ParseDeepLink(null);
                });
        }

        /// <summary>
        /// Unity pause message: pauseStatus is false when the app comes back to the foreground,
        /// which is when a new app link may be waiting.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (IsInitialized && !pauseStatus)
                ParseDeepLink(null);
        }

        /// <summary>
        /// Requests the Facebook app info and stores its namespace.
        /// </summary>
        /// <param name="Callback">Callback of the request result.</param>
        public void RequestFacebookAppInfo(Action<bool> Callback)
        {
            // A null callback is replaced with a no-op so the later paths can call it without
            // checks.
            if (Callback == null)
                Callback = delegate { };

            IDictionary<string, string> formParams = new Dictionary<string, string>();

            // Without an access token the Graph request is not sent, and the callback gets false
            // at once.
            if (string.IsNullOrEmpty(AccessToken)) {
                PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("RequestFacebookAppInfo failed because access token is empty"));
                Callback(false);
                return;
            }

            // Requests the Graph node named by the app id itself, with an empty form-field
            // dictionary.
            FBWrapper.API(string.Format("{0}", AppId), HttpMethod.GET, delegate(IGraphResult result) 
            {
                if (!string.IsNullOrEmpty(result.Error)) {
                    PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("RequestFacebookAppInfo failed with HTTP Error {0}", result.Error));
                    Callback(false);
                }
                else {
                    object _namespaceObj;

                    // It fails when the "namespace" key is missing and also when its value is not
                    // a string, so Namespace is assigned only a real string.
                    if (!result.ResultDictionary.TryGetValue("namespace", out _namespaceObj) || !(_namespaceObj is string)) {
                        PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("RequestFacebookAppInfo missing namespace, RawResult:{0}", result.RawResult));
                        Callback(false);
                    }
                    else {
                        Namespace = _namespaceObj as string;

                        Callback(true);
                    }
                }
            }, formParams);
        }

        /// <summary>
        /// Only the parsed arguments are cleared; DeepLink and lastAppLink stay, so the same link
        /// is not parsed again later.
        /// </summary>
        public static void ClearDeepLinkData()
        {
            DeepLinkArgs = null;
        }

        /// <summary>
        /// onParsed is the continuation: with a new link it runs after the redirect resolves; with
        /// no new link it runs at once. When null, a new link leads to a reconnect instead.
        /// </summary>
        private void ParseDeepLink(Action onParsed)
        {
            FBWrapper.GetAppLink(delegate(Uri deepLink) 
            {
                // Both checks reject a null link, since default(Uri) is null. The lastAppLink
                // comparison keeps a repeated link from being processed twice.
                if (deepLink != default(Uri) && !deepLink.Equals(default(Uri)) && !deepLink.Equals(lastAppLink))
                {
                    // Recorded before the redirect is resolved, so a second call made while that
                    // request is still pending treats the same link as already seen.
                    lastAppLink = deepLink;
                    // The link's absolute URI is resolved over HTTP, and the redirect location,
                    // not the original link, becomes DeepLink.
                    HTTPClient.ResolveUrl(deepLink.AbsoluteUri, (string redirectLocation)=>
                    {
                        try
                        {
                            DeepLink = new Uri(redirectLocation);

                            // Takes the "al_applink_data" query argument of the resolved link,
                            // which is expected to hold JSON.
                            string json = DeepLink.NullChain((link) => UriUtils.TryParseQueryArgs(link, true)).NullChain((args) => args.GetOrDefault("al_applink_data",null));
                            var jsonAsList = json.NullChain(MiscExt.FromJSONString);
                            // The arguments are chosen by fallback: first the decoded
                            // al_applink_data JSON, then the link's own query arguments if that
                            // produced nothing, and finally an empty dictionary. DeepLinkArgs is
                            // therefore not null after this block.
                            DeepLinkArgs = jsonAsList.NullChain(MiscExt.ToDictionary<string, string>);
                            DeepLinkArgs = DeepLinkArgs ?? DeepLink.NullChain((link) => UriUtils.TryParseQueryArgs(link, true));
                            DeepLinkArgs = DeepLinkArgs ?? new Dictionary<string, string>();

                            // Analytics receive both the link from the SDK and the URL it resolved
                            // to.
                            PersistentSingleton<TalsavikAnalytics, HideInHierarchy>.Instance.RegisterDeepLinkEvent(deepLink.AbsoluteUri, redirectLocation);
                        }
                        catch(Exception)
                        {
                            // If building the Uri or parsing the arguments throws, the arguments
                            // become empty and the steps below still run.
                            DeepLinkArgs = new Dictionary<string, string>();
                        }

                        PSLog.L(CommonLogCategories.FacebookDeepLink).Invoke(PSLog.Format(CommonLogCategories.FacebookDeepLink, "Processing deep link: {0},  args: {1}", DeepLink, SimpleJson.Serialize(DeepLinkArgs)));
                        // The connection is told about the new link before the reconnect or
                        // continuation below.
                        GameController.Instance.Connection.UpdateDeepLink();

                        if (onParsed == null) {
                            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Reconnect();
                        }
                        else {
                            onParsed();
                        }
                    }, 30);
                }
                else if (onParsed != null) {
                    onParsed();
                }
            });
        }

        #endregion

        /// <summary>
        /// The scope is a comma-separated string that SplitScope turns into the list the SDK login
        /// calls take. read picks read or publish permissions.
        /// </summary>
        public void Login(string scope, bool read, FacebookDelegate<ILoginResult> callback = null)
        {
            // Shared completion for both login kinds. It refreshes Namespace through
            // RequestFacebookAppInfo and only then passes the login result to the callback.
            Action<ILoginResult> onLoginComplete = delegate(ILoginResult result) 
            {
                RequestFacebookAppInfo((bool ok)=> 
                {
                    // The server command carries the login's error and raw result text, and is
                    // sent only when the app info request succeeded.
                    if (ok) {
                        // Only log on success
                        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.AddServerCommand(
                            new ServerCommand("OnFacebookLoginComplete", SmartFoxHelpers.CreateBaseEvent("Event", new System.Collections.Hashtable() {
                                { "error", result.Error },
                                { "text", result.RawResult }
                            }))
                        );
                    }
                    else {
                        PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Couldn't get app info, aborting login"));
                    }

                    // The caller's callback gets the login result whether or not the app info
                    // request succeeded.
                    if (callback != null) {
                        callback(result);
                    }
                });
            };

            if (read) {
                FBWrapper.LogInWithReadPermissions(SplitScope(scope), delegate(ILoginResult result) 
                {
                    onLoginComplete(result);
                });
            } else {
                FBWrapper.LogInWithPublishPermissions(SplitScope(scope), delegate(ILoginResult result) 
                {
                    onLoginComplete(result);
                });
            }
        }

        public void Logout()
        {
            FBWrapper.LogOut();
        }

        /// <summary>
        /// If the player is already logged in, subscribers are notified at once; otherwise it logs
        /// in with the default read permissions from the project settings, and LoginCallback
        /// notifies only if that login worked.
        /// </summary>
        void OnInitComplete()
        {
            PSLog.L(CommonLogCategories.Facebook).Invoke(PSLog.Format("Facebook init complete."));

            if (IsLoggedIn)
                OnLoggedIn();
            else
                Login(ProjectSettings.GetInstance().FacebookSettings.LoginPermissions, read: true, callback:LoginCallback);
        }

        /// <summary>
        /// The result object is not inspected; the SDK's logged-in state decides whether
        /// subscribers are told.
        /// </summary>
        private void LoginCallback(ILoginResult result)
        {
             if (IsLoggedIn)
                OnLoggedIn();
        }

        /// <summary>
        /// Raises PlayerHasLoggedInFacebook through the backing delegate, checking it for null
        /// first so there is no call when nobody has subscribed.
        /// </summary>
        void OnLoggedIn()
        {
            PSLog.L(CommonLogCategories.Facebook).Invoke(PSLog.Format("Logged in. ID:{0}", UserId));

            if (playerLoggedInFB != null)
                playerLoggedInFB();
        }

        // Perform an API against the current user's graph API endpoint
        public void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null)
        {
            // Errors are logged here, but the result still goes to the callback, which must check
            // result.Error itself.
            FBWrapper.API(query, method, delegate(IGraphResult result) 
            {
                if (!string.IsNullOrEmpty(result.Error)) {
                    PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("API request ({0}) '{1}' failed with error '{2}'", method, query, result.Error));
                }

                if (callback != null)
                    callback(result);
            }, formData);
        }
        
        /// <summary>
        /// Prefixes the query with the current user's node. For example, "scores" becomes
        /// "me/scores".
        /// </summary>
        public void API_Me(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null)
        {
            API(string.Format("me/{0}", query), method, callback, formData);
        }

        /// <summary>
        /// Builds "userId/query". For example, "123" and "friends" give "123/friends".
        /// </summary>
        public void API_User(string userId, string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null)
        {
            API(string.Format("{0}/{1}", userId, query), method, callback, formData);
        }

        /// <summary>
        /// Splits a string containing the comma-separated scope into a list.
        /// </summary>
        /// <param name="scope">The list of comma-separated scope.</param>
        /// <returns>The comma-separated scope splitted by a list.</returns>
        public List<string> SplitScope(string scope)
        {
            var list = new List<string>();
            list.AddRange(scope.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
            return list;
        }

        /// <summary>
        /// Validate whether the scope should ask for permission.
        /// </summary>
        /// <returns><c>true</c>, if the scope should ask for permission, <c>false</c> otherwise.</returns>
        /// <param name="scope">The list of comma-separated scope.</param>
        public bool ShouldAskForPermission(string scope)
        {
            List<string> scopes = SplitScope(scope);
            bool shouldAsk = false;

            foreach (var s in scopes) {
                if (!PlayerPrefs.HasKey(string.Format("facebook.permissions.{0}", s))) {
                    shouldAsk = true;
                    break;
                }
            }

            return shouldAsk;
        }

        /// <summary>
        /// Remembers the specified scope permission, in case the user already has accepted this invitation before.
        /// </summary>
        /// <param name="scope">The specified scope permission.</param>
        public void RememberScopePermission(string scope)
        {
            List<string> scopes = SplitScope(scope);

            foreach (var s in scopes) {
                PlayerPrefs.SetInt(string.Format("facebook.permissions.{0}", s), 1);
            }
        }

        /// <summary>
        /// Merges the provided scope with the default scope.
        /// </summary>
        /// <returns>The scope containing all permissions providing both scopes.</returns>
        /// <param name="scope">The list of comma-separated scope.</param>
        public string MergeScope(string scope)
        {
            var settings = ProjectSettings.GetInstance();
            List<string> scopes = SplitScope(settings.FacebookSettings.LoginPermissions);
            List<string> newScopes = SplitScope(scope);

            foreach (var newS in newScopes) {
                if (!scopes.Contains(newS))
                    scopes.Add(newS);
            }

            return string.Join(",", scopes.ToArray());
        }

        /// <summary>
        /// Checks if the current scope is already part of the logged in FB scope. This method doesn't send a login request.
        /// </summary>
        /// <param name="scope">The list of comma-separated scope.</param>
        /// <param name="read">If set to <c>true</c>, it is considered a read permission.</param>
        /// <param name="result">The result of this check.</param>
        public void CheckScope(string scope, bool read, Action<bool, List<string>> result)
        {
            // With an empty scope and a known permission list nothing is checked, so the result
            // stays true.
            bool success = true; // assumes true in case no scope is present

            List<string> currentScopes = SplitScope(scope);

            if (FBWrapper.Permissions != null) {
                foreach (var existingScope in currentScopes) {
                    if (!FBWrapper.Permissions.Contains(existingScope)) {
                        success = false;
                        break;
                    }
                }
            }
            else {
                // No permission list at all counts as not granted, even for an empty scope.
                success = false;
            }

            result.SafeInvoke(success, currentScopes);
        }

        /// <summary>
        /// Checks permissions for post actions
        /// </summary>
        /// <param name="action">Post action callback</param>
        /// <param name="verifyMessage">Optional validation message</param>
        public void CheckAndRunPostPermission(Action action, string verifyMessage = null)
        {
            // The verifyMessage argument, when given, is shown instead of the localized
            // "Facebook.AskForPostPermission" text.
            Scene currentScene = GameController.GetCurrentScene();

            if(currentScene)
                currentScene.CheckReminderAndRun((!string.IsNullOrEmpty(verifyMessage)) ? verifyMessage : Locales.GetInstance().Get("Facebook.AskForPostPermission"), "facebook.postpermission", action);
        }

        /// <summary>
        /// Checks the scope and validates whether it is necessary to show the warning.
        /// </summary>
        /// <param name="scope">The list of comma-separated scope.</param>
        /// <param name="verifyMessage">Optional validation message.</param>
        /// <param name="action">The action to invoke after the user accepts this invitation.</param>
        /// <param name="onFail">The action to invoke if the user doesn't accept this invitation.</param>
        void CheckAndRunRemember(string scope, string verifyMessage, Action action, Action onFail)
        {
            if (ShouldAskForPermission(scope)) {
                Scene currentScene = GameController.GetCurrentScene();

                // With no current scene the dialog is not shown, and neither action nor onFail
                // runs.
                if(currentScene)
                    currentScene.ShowMessageRemember((!string.IsNullOrEmpty(verifyMessage)) ? verifyMessage : Locales.GetInstance().Get("Facebook.PermissionError"), null, delegate(bool accept, bool remember) {
                        if (accept) {
                            action();

                            if (remember) {
                                RememberScopePermission(scope);
                            }
                        }
                        else {
                            if (onFail != null) {
                                onFail();
                            }
                        }
                    });
            }
            else {
                action();
            }
        }

        /// <summary>
        /// Checks the scope and perform the specified action if permition was granted.
        /// </summary>
        /// <param name="scope">The list of comma-separated scope.</param>
        /// <param name="read">If set to <c>true</c>, it is considered a read permission.</param>
        /// <param name="action">The action to invoke after the user accepts this invitation.</param>
        /// <param name="onFail">The action to invoke if the user doesn't accept this invitation.</param>
        /// <param name="showError">If set to <c>true</c>, it shows a popup in case the action is not permitted.</param>
        public void CheckScopeAndRun(string scope, bool read, Action action, Action onFail = null, bool showError = true, 
                                    bool verify = false, string verifyMessage = null)
        {
            CheckScope(scope, read, delegate(bool result, List<string> permissions) {
                if (result == false) {
                    // The login request is wrapped in a delegate so that CheckAndRunRemember can
                    // run it after the player accepts, or it can be called directly.
                    Action request = ()=> {
                        Login(scope, read, delegate(ILoginResult fbResult) {
                            if (string.IsNullOrEmpty(fbResult.Error)) {
                                // If the current access token doesn't have the requested scope, we need to check if the sucess
                                // of this login result contains the requested scopes.
                                CheckScope(scope, read, delegate(bool result2, List<string> permissions2) {
                                    if (result2) {
                                        action();
                                    }
                                    else {
                                        if (showError) {
                                            ShowScopeError(scope);
                                        }

                                        if (onFail != null) {
                                            onFail();
                                        }
                                    }
                                });
                            }
                            else {
                                if (showError) {
                                    ShowScopeError(scope);
                                }

                                if (onFail != null) {
                                    onFail();
                                }
                            }
                        });
                    };

                    // With verify set, declining the dialog calls onFail directly, without
                    // ShowScopeError.
                    if (verify)
                        CheckAndRunRemember(scope, verifyMessage, request, onFail);
                    else
                        request();
                }
                else {
                    action();
                }
            });
        }

        /// <summary>
        /// Shows the error for the provided scope by converting individual scope parameters into Locale strings.
        /// </summary>
        /// <param name="scope">The list of comma-separated scope.</param>
        public void ShowScopeError(string scope)
        {
            List<string> permissions = SplitScope(scope);
            List<string> permissionsLocale = new List<string>();

            foreach (var p in permissions) {
                permissionsLocale.Add(Locales.GetInstance().Get(string.Format("Facebook.PermissionError.{0}", p)));
            }

            GameController.GetCurrentScene().Map(currentScene => {
                currentScene.ShowMessage(Locales.GetInstance().Get("Facebook.PermissionError", string.Join(", ", permissionsLocale.ToArray())));
            });
        }

        /// <summary>
        /// Needs the read scope user_friends. With showError false, a denied scope runs onFail
        /// without a popup. The query asks for name, id and a 100-wide picture, up to 1000 entries.
        /// </summary>
        public void ListInvitableFriends(FacebookDelegate<IGraphResult> callback, System.Action onFail)
        {
            CheckScopeAndRun("user_friends", true, () => {
                API_Me("invitable_friends?fields=name,id,picture.width(100)&limit=1000", HttpMethod.GET, callback);
            }, onFail, showError: false);
        }

        /// <summary>
        /// True from the start of SendInvitation until the result has been handled. After a success
        /// it stays true until the success popup is destroyed.
        /// </summary>
        public bool isSendingInvitation;
        public void SendInvitation(string message, string[] to, Action<bool> callback)
        {
            isSendingInvitation = true;

            FBWrapper.AppRequest(message, to, callback: (fbresult) =>
            {
                // The raw SDK result is parsed as JSON. Any of the keys error_code, cancelled,
                // error or error_message means failure.
                System.Collections.Hashtable result = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(fbresult.RawResult);
                bool success = !result.Contains("error_code") && !result.Contains("cancelled") && !result.Contains("error") && !result.Contains("error_message");

                if (success)
                {
                    Scene currentScene = GameController.GetCurrentScene();

                    // Without a scene the success popup cannot be shown, so the invitation is
                    // reported as failed and the flag is cleared.
                    if (currentScene == null)
                    {
                        callback(false);
                        isSendingInvitation = false;
                        return;
                    }

                    currentScene.OpenPopup<PopupError>(delegate(PopupError p) {

                        // The popup text is filled with the number of recipients, to.Length.
                        p.SetText(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupError.InviteFriendsSuccess", to.Length));
                        p.SetFeedback(PopupError.FeedbackType.Ok);
                        p.OnPreDestroy = (popup) =>
                        {
                            isSendingInvitation = false;
                        };

                    }, null);

                    // The callback gets true right after the popup is requested, while
                    // isSendingInvitation stays true until that popup closes.
                    callback(true);
                }
                else
                {
                    callback(false);
                    isSendingInvitation = false;
                }
            });
        }

        #region Post Actions
        /// <summary>
        /// Needs login, a GameController with an FBController, and a Namespace. When logged in but
        /// another condition fails, nothing happens. When not logged in, a login reminder popup is
        /// shown instead.
        /// </summary>
        public static void PostFeed(string title, string description, FacebookDelegate<IShareResult> fDelegate = null) {
            if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(FacebookController.Namespace)) {
                
                FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;

                // The publish_actions scope is made sure of first; only after that does the
                // post-permission reminder run before the share dialog opens.
                fbController.CheckScopeAndRun("publish_actions", false, ()=> {
                    fbController.CheckAndRunPostPermission(()=> {
                        string appLink = "https://apps.facebook.com/" + Namespace;
                        string graphicLink = GameController.GetGlobalString("static_content_server_url") + @"/images/logos/" + GameName + ".png";
                        FBWrapper.ShareLink(appLink.TryParseUri(), title, description, graphicLink.TryParseUri(), fDelegate);
                    });
                });
            }
            else if(!IsLoggedIn) {
                GameController.GetCurrentScene().Map(currentScene => {
                    currentScene.OpenPopup<PopupSystem>((p)=> {
                        p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.FacebookShareReminder"), PopupSystem.CustomType.FacebookLoginReminer);
                    });
                });
            }
        }
       
        /// <summary>
        /// Same preconditions and share as PostFeed, but the share runs right after the scope
        /// check, without the post-permission reminder.
        /// </summary>
        public static void PostFeedWithoutCustomPopup(string title, string description, FacebookDelegate<IShareResult> fDelegate = null)
        {
            if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(Namespace))
            {

                FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;

                fbController.CheckScopeAndRun("publish_actions", false, () => {
                    string appLink = "https://apps.facebook.com/" + Namespace;
                    string graphicLink = GameController.GetGlobalString("static_content_server_url") + @"/images/logos/" + GameName + ".png";
                    FBWrapper.ShareLink(appLink.TryParseUri(), title, description, graphicLink.TryParseUri(), fDelegate);
                });
            }
            else if (!IsLoggedIn)
            {
                GameController.GetCurrentScene().Map(currentScene => {
                    currentScene.OpenPopup<PopupSystem>((p) => {
                        p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.FacebookShareReminder"), PopupSystem.CustomType.FacebookLoginReminer);
                    });
                });
            }
        }

        /// <summary>
        /// Posts only when publish_actions is already on the token. It never starts a login, and a
        /// missing scope leaves it silent. Namespace is not needed here.
        /// </summary>
        public static void PostScore(long score)
        {
            if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null) {
                
                FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
                fbController.CheckScope("publish_actions", false, (success, permissions) => {
                    if(success) {
                        // The score is sent as the form field "score", for example 1500 as "1500".
                        // The result is only logged.
                        fbController.API_Me("scores", HttpMethod.POST, (r)=> {
                            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format("Result[SCR] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
                        }, new Dictionary<string, string>()
                            {
                                { "score", score.ToString() },
                            }
                        );
                    }
                });           
            }
        }

        /// <summary>
        /// Like PostScore: it posts only with an already granted publish_actions scope, and sends
        /// the achievement as the form field "achievement".
        /// </summary>
        public static void PostAchievement(string achievement)
        {
            if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null) {
                
                FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
                fbController.CheckScope("publish_actions", false, (success, permissions) => {
                    if(success) {
                        fbController.API_Me("achievements", HttpMethod.POST, (r)=> {
                            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format("Result[ACH] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
                        }, new Dictionary<string, string>()
                            {
                                { "achievement", achievement },
                            }
                        );
                    }
                });           
            }
        }

        /// <summary>
        /// action is a path under "me/", and ogDict is sent as the form data. It posts only when
        /// publish_actions is already granted and Namespace is set. graphApiVersion does not change
        /// the request.
        /// </summary>
        public static void PostOpenGraphStory(string action, Dictionary<string, string> ogDict, float graphApiVersion)
        {
            if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(Namespace)) {
                
                FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;               
                fbController.CheckScope("publish_actions", false, (success, permissions) => {
                    if(success) {
                        fbController.API_Me(action, HttpMethod.POST, (r)=> {
                            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format("Result[OG] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
                        }, 
                        ogDict);
                    }
                });           
            }
        }

        /// <summary>
        /// One specific GameName value is replaced by another display name, and the result is
        /// capitalized before it fills the localized title and body.
        /// </summary>
        public static void ShareStandard(FacebookDelegate<IShareResult> fDelegate = null) {
            string gameName_Beautified = GameName.Equals("chupate") ? "luno" : GameName;
            gameName_Beautified = StringUtils.Capitalize(gameName_Beautified);

            string title = Locales.Instance.Get("FacebookFeed.placeholder1-title", gameName_Beautified);
            string description = Locales.Instance.Get("FacebookFeed.placeholder1-body", gameName_Beautified);

            // A caller-supplied delegate takes over the result completely, so the "social.share"
            // lobby action is then never requested here.
            PostFeed(title, description, (IShareResult r) => {
                if (fDelegate != null) {
                    fDelegate(r);
                }
                else if(!r.RawResult.Contains("\"cancelled\":true") && string.IsNullOrEmpty(r.Error)) {
                    // NOTE: Validation should not be handles like this.
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestLobbyAction("social.share", 1, -1);
                }
            });
        }

        /// <summary>
        /// Posts straight to the "me/feed" Graph endpoint with link, caption, description and
        /// picture fields, instead of opening the share dialog. Callback is not called when the
        /// preconditions fail or the scope is refused, since no onFail is passed.
        /// </summary>
        public static void PostFeedWithPermission(string title, string description, Action<bool> Callback = null)
        {
            if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(Namespace)) {
                FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
                
                fbController.CheckScopeAndRun("publish_actions", false, ()=> {
                    string appLink = "https://apps.facebook.com/" + Namespace;
                    string graphicLink = GameController.GetGlobalString("static_content_server_url") + @"/images/logos/" + GameName + ".png";

                    fbController.API_Me("feed", HttpMethod.POST, (result) => {
                        if(string.IsNullOrEmpty(result.Error)) {
                            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format("Successfully posted feed. Result: {0}", result.RawResult));

                            if(Callback != null) {
                                Callback(true);
                            }
                        } else {
                            PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Error posting feed. Error: {0}", result.Error));

                            if(Callback != null) {
                                Callback(false);
                            }
                        }
                    }, new Dictionary<string, string>()
                    {
                        { "link", appLink },
                        { "caption", title },
                        { "description", description },
                        { "picture", graphicLink }
                    });
                });
            }
        }

        /// <summary>
        /// Each null argument gets a default: the current user as recipient, the app link from
        /// Namespace, and the game logo URL. No scope check is made before calling the wrapper.
        /// </summary>
        public static void FeedShare(string toId = null, string link = null, string linkName = "", string linkCaption = "", string linkDescription = "", string pictureUrl = null)
        {
            if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(Namespace)) {
                toId = toId ?? GetUserId();
                link = link ?? "https://apps.facebook.com/" + Namespace;
                pictureUrl = pictureUrl ?? GameController.GetGlobalString("static_content_server_url") + @"/images/logos/" + GameName + ".png";

                FBWrapper.FeedShare(toId, link: link.TryParseUri(), linkName: linkName, linkCaption: linkCaption, linkDescription: linkDescription, pictureUrl: pictureUrl.TryParseUri());
            }
        }
        #endregion
     
        #region Helpers
        private static string GetUserId() {
            return FBWrapper.UserId;
        }
        #endregion
    }
}
