/*
 * Static helpers the game shares: destroying Unity objects, joining resource paths, color and
 * modulo math, enum parsing, time and list formatting, and opening URLs in the browser, a webview
 * popup or a mail client. The webview and campaign helpers go through the current scene and do
 * nothing, or return null, when there is none. The support mail reads its address from a global
 * property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using TalsaVik.Actors.Campaign;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TaldaRio
{
    public static class Utils
    {
        private const string SUPPORT_MAIL_PROP = "game.conf.support_mail";
        private const string HTML_CAMPAIGN_URL = "url";

        #region Objects

        public static void Destroy(Object obj, float delay = 0f)
        {
            Object.Destroy(obj, delay);
        }

        public static void DestroyObj(Object obj, float delay)
        {
            Object.Destroy(obj, delay);
        }

        #endregion

        #region Paths and colors

        /// <summary>
        /// Joins path parts with '/', as resource and URL paths are written.
        /// </summary>
        public static string CombinePaths(params string[] parts)
        {
            // Null or empty parts are dropped before indexing; the first kept part loses only
            // trailing slashes, later ones lose both ends: "a/", "", "/b/" give "a/b", and a
            // leading "/" on the first part stays.
            return string.Join("/", parts.Where(p => !string.IsNullOrEmpty(p)).Select((p, i) => i == 0 ? p.TrimEnd('/') : p.Trim('/')).ToArray());
        }

        public static Color ColorWithAlpha(Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }

        #endregion

        #region Maths and enums

        /// <summary>
        /// Modulo that is never negative, for wrapping indices.
        /// </summary>
        public static int Mod(int value, int modulus)
        {
            // Example: Mod(-1, 5) gives -1 % 5 = -1, plus 5 is 4, and 4 % 5 is 4; a zero modulus
            // throws DivideByZeroException.
            return ((value % modulus) + modulus) % modulus;
        }

        public static bool IsEnumFlagPresent(Enum value, Enum flag)
        {
            return value.HasFlag(flag);
        }

        public static string[] GetName<TEnum>()
        {
            return Enum.GetNames(typeof(TEnum));
        }

        public static T EnumFromString<T>(string value)
        {
            // Matching is case-insensitive; a name that matches no member throws
            // ArgumentException.
            return (T)Enum.Parse(typeof(T), value, true);
        }

        #endregion

        #region Time and formatting

        public static long GetCurrentUnixTimestampMillis()
        {
            return TimeUtils.CurrentTimeMillis();
        }

        public static string ArrayListToString(ArrayList list)
        {
            // Nested ArrayLists print recursively, as in [1, [2, 3]]; other items go through
            // Convert.ToString, which turns null into an empty string.
            return "[" + string.Join(", ", list.Cast<object>().Select(o => o is ArrayList ? ArrayListToString((ArrayList)o) : Convert.ToString(o)).ToArray()) + "]";
        }

        #endregion

        #region Browser, webview and campaigns

        public static void OpenInWebView(string url, bool transparent = false, bool showDim = true, bool showCloseButton = true)
        {
            var scene = GameController.GetCurrentScene();
            if (scene != null)
                scene.OpenPopup<PopupWebview>(popup => popup.Init(url, null, transparent, showDim, showCloseButton));
        }

        public static void OpenInBrowser(string url)
        {
            Application.OpenURL(url);
        }

        /// <summary>
        /// Opens the webview of a campaign's HTML actions: the page at the "url" of the first one's content.
        /// </summary>
        public static void OpenHtmlCampaign(List<ActionDecision> decisions)
        {
            var scene = GameController.GetCurrentScene();
            // Decisions must hold at least one item, since it is indexed before the scene is
            // checked; a missing "url" key gives an empty url.
            string url = decisions[0].Action.Content.GetString(HTML_CAMPAIGN_URL, string.Empty);
            if (scene != null)
                scene.OpenPopup<PopupCampaignWebview>(popup => popup.Init(url));
        }

        public static PopupCampaignWebview RetrieveHtmlCampaignWebview()
        {
            var scene = GameController.GetCurrentScene();
            return scene == null ? null : scene.FindPopup<PopupCampaignWebview>();
        }

        #endregion

        /// <summary>
        /// Opens a mail to support with the data of a purchase the server could not validate.
        /// </summary>
        public static void SendPurchaseValidationFailedSupportMail(PaymentReceipt receipt)
        {
            string subject = string.Format("{0}: purchase validation failed", ProjectSettings.GetGameName());
            string body = string.Format("Product: {0}\nTransaction: {1}\nUser: {2}\nError: {3}\n{4}",
                receipt.Id, receipt.TransactionID, receipt.UserId, receipt.Error, GameController.GetDeviceInfo());
            // Subject and body are percent-escaped so their newlines and ampersands survive inside
            // the mailto query.
            Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}",
                GameController.GetGlobalString(SUPPORT_MAIL_PROP), Uri.EscapeDataString(subject), Uri.EscapeDataString(body)));
        }
    }
}
