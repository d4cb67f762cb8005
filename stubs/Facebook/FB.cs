// Stand-in for the Facebook SDK for Unity 7.x (Facebook.Unity.FB): a sign-in service, not rebuilt. Init succeeds; login
// signs in one stand-in user (id 10000000001, "Stand-in User") with the token "facebook-standin-token", granting the
// permissions asked for; the Graph API answers with that user, a small list of invitable friends of its own, no other
// friends, the app (namespace "standinapp") and refuses writes; shares and feeds complete with a new post id, app requests
// with a new request id and their recipients; there is no app link.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        private const string StandInToken = "facebook-standin-token";
        private const string StandInUserId = "10000000001";
        private const string StandInUserName = "Stand-in User";
        private const string StandInAppNamespace = "standinapp";
        private static readonly string[] InvitableFriendNames = { "Ann Stand-in", "Bob Stand-in", "Carla Stand-in" };

        // The last post or request id given.
        private static int lastId;

        private static string appId;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        public static string GraphApiVersion { get; set; }

        public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true,
            bool xfbml = false, bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US",
            HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            FB.appId = appId;
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// The body is empty here, while the SDK logs an app activation event to Facebook.
        /// </summary>
        public static void ActivateApp()
        {
        }

        /// <summary>
        /// The SDK shows a Facebook login that the user may cancel. This stub signs in at once,
        /// never cancels, and grants every permission asked for plus those already held.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var granted = (AccessToken.CurrentAccessToken?.Permissions ?? Enumerable.Empty<string>()).Union(permissions).ToList();
            AccessToken.CurrentAccessToken = new AccessToken(StandInToken, StandInUserId, DateTime.UtcNow.AddDays(60), granted);
            var answer = new Dictionary<string, object> {
                { "access_token", StandInToken },
                { "user_id", StandInUserId },
                { "granted_permissions", string.Join(",", granted) }
            };
            callback?.Invoke(new Result(answer) { AccessToken = AccessToken.CurrentAccessToken });
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogInWithReadPermissions(permissions, callback);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// The SDK sends the query to the Graph API. Here a few GET paths are answered locally and
        /// every other method is refused.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            string path = query.Split('?')[0].Trim('/');
            Dictionary<string, object> answer;
            if (!IsLoggedIn)
            {
                answer = GraphError("An active access token must be used to query information about the current user.", 2500);
            }
            else if (method != HttpMethod.GET)
            {
                answer = GraphError("(#200) Requires extended permission: publish_actions", 200);
            }
            else if (path == appId)
            {
                answer = new Dictionary<string, object> { { "id", appId }, { "namespace", StandInAppNamespace } };
            }
            else if (path == "me" || path == StandInUserId)
            {
                answer = new Dictionary<string, object> { { "id", StandInUserId }, { "name", StandInUserName } };
            }
            else if (path == "me/invitable_friends" || path == StandInUserId + "/invitable_friends")
            {
                answer = new Dictionary<string, object> { { "data", InvitableFriendNames.Select((name, i) =>
                    new Dictionary<string, object> { { "id", "invitable-" + (i + 1) }, { "name", name } }).ToArray() } };
            }
            else if (path.StartsWith("me/") || path.StartsWith(StandInUserId + "/"))
            {
                answer = new Dictionary<string, object> { { "data", new object[0] } };
            }
            else
            {
                answer = GraphError("Unsupported get request.", 100);
            }
            callback?.Invoke(new Result(answer));
        }

        /// <summary>
        /// The SDK fetches the app's link; here the Url is always empty.
        /// </summary>
        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            callback(new Result(new Dictionary<string, object>()) { Url = string.Empty });
        }

        /// <summary>
        /// The SDK shows a request dialog the user may cancel. Here it completes at once with a new
        /// request id.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            callback?.Invoke(new Result(new Dictionary<string, object> { { "request", (++lastId).ToString() }, { "to", (to ?? Enumerable.Empty<string>()).ToArray() } }));
        }

        /// <summary>
        /// In the SDK, sharing shows a dialog. Here ShareLink and FeedShare both succeed at once
        /// with a new post id.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
            FacebookDelegate<IShareResult> callback = null)
        {
            callback?.Invoke(new Result(Posted()));
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "",
            string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            callback?.Invoke(new Result(Posted()));
        }

        private static Dictionary<string, object> Posted()
        {
            return new Dictionary<string, object> { { "postId", StandInUserId + "_" + ++lastId } };
        }

        private static Dictionary<string, object> GraphError(string message, int code)
        {
            return new Dictionary<string, object> {
                { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" }, { "code", code } } }
            };
        }

        public static class Mobile
        {
            /// <summary>
            /// Here the expiry is renewed locally, without contacting Facebook.
            /// </summary>
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                var current = AccessToken.CurrentAccessToken;
                if (current == null)
                {
                    callback?.Invoke(new Result(GraphError("No current access token.", 190)));
                    return;
                }
                AccessToken.CurrentAccessToken = new AccessToken(current.TokenString, current.UserId, DateTime.UtcNow.AddDays(60), current.Permissions);
                callback?.Invoke(new Result(new Dictionary<string, object> { { "access_token", current.TokenString } }) { AccessToken = AccessToken.CurrentAccessToken });
            }
        }
    }
}
