/*
 * Gives a thin static front for the Facebook Unity SDK, forwarding each call to FB, FB.Mobile or
 * the current AccessToken. The token-based properties read AccessToken.CurrentAccessToken on every
 * access and give null while there is none, so callers must check for null. GetAppLink alone
 * reshapes its result, handing the callback a Uri instead of the SDK result.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace TaldaRio.FacebookSDK
{
    public static class FBWrapper
    {
        public static bool IsInitialized { get { return FB.IsInitialized; } }
        public static bool IsLoggedIn { get { return FB.IsLoggedIn; } }
        public static string UserId { get { return AccessToken.CurrentAccessToken == null ? null : AccessToken.CurrentAccessToken.UserId; } }
        public static string TokenString { get { return AccessToken.CurrentAccessToken == null ? null : AccessToken.CurrentAccessToken.TokenString; } }
        public static IEnumerable<string> Permissions { get { return AccessToken.CurrentAccessToken == null ? null : AccessToken.CurrentAccessToken.Permissions; } }
        /// <summary>
        /// Write-only: it sets the Graph API version the SDK uses, and there is no getter.
        /// </summary>
        public static string GraphApiVersion { set { FB.GraphApiVersion = value; } }

        public static void Init(string appId, string channelUrl, bool Cookie, bool Logging, bool Status, bool Xfbml, bool FrictionlessRequests,
            string authResponse, string locale, HideUnityDelegate hideUnityDelegate, InitDelegate initDelegate, Action onShutdownDelegate)
        {
            FB.Init(appId, null, Cookie, Logging, Status, Xfbml, FrictionlessRequests, authResponse, locale, hideUnityDelegate, initDelegate);
        }

        public static void ActivateApp()
        {
            FB.ActivateApp();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            FB.LogInWithReadPermissions(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            FB.LogInWithPublishPermissions(permissions, callback);
        }

        public static void LogOut()
        {
            FB.LogOut();
        }

        public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
        {
            // Goes through FB.Mobile, the SDK's mobile-only API.
            FB.Mobile.RefreshCurrentAccessToken(callback);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
        {
            FB.API(query, method, callback, formData);
        }

        public static void GetAppLink(Action<Uri> callback)
        {
            FB.GetAppLink(result => {
                Uri link;
                // The callback gets null when the result carries an error or its Url is not an
                // absolute URI, since default(Uri) is null.
                callback(string.IsNullOrEmpty(result.Error) && Uri.TryCreate(result.Url, UriKind.Absolute, out link) ? link : default(Uri));
            });
        }

        public static void AppRequest(string message, string[] to, FacebookDelegate<IAppRequestResult> callback)
        {
            // The named callback argument leaves the optional parameters in between at the SDK's
            // defaults.
            FB.AppRequest(message, to, callback: callback);
        }

        public static void ShareLink(Uri contentUrl, string title, string description, Uri photoUrl, FacebookDelegate<IShareResult> callback)
        {
            FB.ShareLink(contentUrl, title, description, photoUrl, callback);
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri pictureUrl)
        {
            // No callback is passed, so the outcome of the feed dialog is not reported.
            FB.FeedShare(toId, link, linkName, linkCaption, linkDescription, pictureUrl);
        }
    }
}
