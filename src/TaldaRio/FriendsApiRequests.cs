/*
 * Each public method picks an HTTP verb, a path under the friends API and its arguments, and hands
 * them to Send. Send copies the arguments, adds the player's talsavik token and builds the URL
 * from the game host. It sends GET requests as GET and every other verb as a POST with an override
 * header. Responses come back as raw text, so parsing is left to the callbacks.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.HTTP;

namespace TaldaRio {
    /// <summary>
    /// The game host's friends API, {GameHost}/api/user/friends..., for the player of the talsavik token.
    /// Lists answer {"values":[...],"totalAmount":n}; start and max page them (max -1: all).
    /// </summary>
    public static class FriendsApiRequests {
        public static void GetListOfFriends (Action<string> onSuccess, Action<string> onError, int start, int max) {
            Send (HttpMethod.GET, "friends", Page (start, max), onSuccess, onError);
        }

        /// <summary>
        /// Requests sent and received; sent 0 or 1 gives only the received or only the sent ones.
        /// </summary>
        public static void GetListOfRequests (Action<string> onSuccess, Action<string> onError, int start, int max, int sent = -1) {
            // Starts from the paging pair so that "sent" is added next to it.
            var args = Page (start, max);
            if (sent >= 0) {
                // bool.ToString gives "True" or "False", hence the lowering; any positive sent,
                // such as 2, also means "true".
                args["sent"] = (sent != 0).ToString ().ToLowerInvariant ();
            }
            Send (HttpMethod.GET, "friends/requests", args, onSuccess, onError);
        }

        public static void GetListOfFriendsBanned (Action<string> onSuccess, Action<string> onError, int start, int max) {
            Send (HttpMethod.GET, "friends/banned", Page (start, max), onSuccess, onError);
        }

        public static void GetFriendInfo (Action<string> onSuccess, Action<string> onError, long friendId) {
            // The id becomes a path segment: 42 gives "friends/42".
            Send (HttpMethod.GET, "friends/" + friendId, null, onSuccess, onError);
        }

        public static void DeleteFriend (Action<string> onSuccess, Action<string> onError, long friendId) {
            Send (HttpMethod.DELETE, "friends/" + friendId, null, onSuccess, onError);
        }

        public static void PutFriendFavourite (Action<string> onSuccess, Action<string> onError, long friendId, bool favourite) {
            // The flag travels as a query parameter, such as "value=true", while the body stays
            // "{}".
            Send (HttpMethod.PUT, "friends/" + friendId + "/favourite", new Dictionary<string, string> { { "value", favourite.ToString ().ToLowerInvariant () } }, onSuccess, onError);
        }

        public static void PutFriendRequestAction (Action<string> onSuccess, Action<string> onError, long friendId, bool accept) {
            Send (HttpMethod.PUT, "friends/requests/" + friendId, new Dictionary<string, string> { { "accept", accept.ToString ().ToLowerInvariant () } }, onSuccess, onError);
        }

        public static void PostFriendRequest (Action<string> onSuccess, Action<string> onError, long friendId) {
            Send (HttpMethod.POST, "friends/requests/" + friendId, null, onSuccess, onError);
        }

        public static void DeleteFriendRequest (Action<string> onSuccess, Action<string> onError, long friendId) {
            Send (HttpMethod.DELETE, "friends/requests/" + friendId, null, onSuccess, onError);
        }

        public static void PostFriendBan (Action<string> onSuccess, Action<string> onError, long friendId) {
            Send (HttpMethod.POST, "friends/banned/" + friendId, null, onSuccess, onError);
        }

        public static void DeleteFriendBan (Action<string> onSuccess, Action<string> onError, long friendId) {
            Send (HttpMethod.DELETE, "friends/banned/" + friendId, null, onSuccess, onError);
        }

        internal static Dictionary<string, string> Page (int start, int max) {
            // Example: start 0 and max -1 give "start=0" and "max=-1", meaning every item from the
            // first.
            return new Dictionary<string, string> { { "start", start.ToString () }, { "max", max.ToString () } };
        }

        /// <summary>
        /// Sends a request to {GameHost}/api/user/{path}; the answer's text goes to onSuccess, an HTTP error to onError.
        /// </summary>
        internal static void Send (HttpMethod method, string path, Dictionary<string, string> args, Action<string> onSuccess, Action<string> onError) {
            // Copying keeps the caller's dictionary free of the token, and a null args becomes an
            // empty set.
            var urlParams = new Dictionary<string, string> (args ?? new Dictionary<string, string> ());
            // Set after the copy, so it replaces any "talsavikToken" the caller passed.
            urlParams["talsavikToken"] = GameClient.Instance.TalsavikToken;
            // For path "friends/requests" the base is "{GameHost}/api/user/friends/requests".
            // ExtraParams.AddToUrl runs first, and BuildURL then appends with "&" if that step
            // already put a "?" in the url.
            string url = BaseAuthentication.ExtraParams.AddToUrl (string.Format ("{0}/api/user/{1}", ProjectSettings.GetGameHost (), path)).BuildURL (urlParams);
            Action<HTTPClient.ResponseData> onFinished = response => {
                if (response.HasError) {
                    onError (response.Error);
                } else {
                    onSuccess (response.Data);
                }
            };

            // Only GET is sent as such; POST, PUT and DELETE all go as a POST whose
            // X-HTTP-Method-Override header carries the verb name, such as "DELETE".
            if (method == HttpMethod.GET) {
                HTTPClient.Instance.Get (url, onFinished, GameController.PS_WWW_TIMEOUT);
            } else {
                HTTPClient.Instance.Post (url, onFinished, "{}", new Dictionary<string, string> {
                    { "Content-Type", "application/json" },
                    { "X-HTTP-Method-Override", method.ToString () }
                }, null, GameController.PS_WWW_TIMEOUT);
            }
        }
    }
}
