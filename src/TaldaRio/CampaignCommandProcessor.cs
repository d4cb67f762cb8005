/*
 * Routes campaign commands, named by a string, to handlers that open store, friends, tournament,
 * profile, ranking or free-coin screens, change the theme, open links, request currency deletion
 * or return to the entry scene. Every call first logs the name with its content and data tables,
 * then dispatches through one switch; names matching no case are logged and otherwise ignored.
 * Handlers read parameters with typed getters that take defaults, so missing keys fall back to
 * those defaults.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public static partial class CampaignCommandProcessor
    {
		/// <summary>
		/// Both tables are passed unchanged to the handler; of the handlers here, only ProcessLink
		/// reads data, taking the link index from it.
		/// </summary>
		public static void ProcessCommand(string name, Hashtable content, Hashtable data)
		{
            LogCommand(name, content, data);

		    switch(name)
		    {
                case "payment.pack": ProcessPayment(content, data); break;
		        case "open.store": ProcessOpenStore(content, data); break;
                case "open.friends": ProcessOpenFriends(content, data); break;
                case "open.tournament": ProcessOpenTournaments(content, data); break;
                case "open.profile": ProcessOpenProfile(content, data); break;
                case "open.ranking": ProcessOpenRanking(content, data); break;
                case "open.freecoins": ProcessOpenFreecoins(content, data); break;
                case "metro": ProcessMetro(content, data); break;
                case "theme": ProcessTheme(content, data); break;
                case "minigame": ProcessMinigame(content, data); break;
                case "link": ProcessLink(content, data); break;
                case "game": ProcessGame(content, data); break;
                case "fastpromo": ProcessFastpromo(content, data); break;
                case "delete.currency": ProcessDeleteCurrency(content, data); break;
                case "share": ProcessShare(content, data); break;
                case "reconnect": ProcessReconnect(content, data); break;
                case "reload": ProcessReload(content, data); break;
		    }
		}

        private static void ProcessOpenStore(Hashtable content, Hashtable data)
        {
            // A missing key gives the empty string, which matches no case, as does any unlisted
            // type, so nothing opens. Coins and credits ask the client for currency packs, while
            // items goes through the current scene.
            string type = content.GetString("type", string.Empty);
            switch(type)
            {
                case "coins": GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins); break;
                case "credits": GameClient.Instance.RequestCurrencyPacks(CurrencyType.Credits); break;
                case "items": GameController.GetCurrentScene().Map(currentScene => currentScene.RequestPowerUpItems()); break;
            }
        }

        private static void ProcessOpenFriends(Hashtable content, Hashtable data)
        {
            GameController.GetCurrentScene().Map(currentScene =>
            {
                currentScene.OpenPopup<PopupInviteFriends>(
                    p => p.Init(null, null, null, null));
            });
        }

        private static void ProcessOpenTournaments(Hashtable content, Hashtable data)
        {
            GameController.GetCurrentScene().Map(currentScene => currentScene.RequestTournamentNext());
        }

        private static void ProcessOpenProfile(Hashtable content, Hashtable data)
        {
            // The id defaults to -1, and any value of zero or below requests the local player's
            // own profile instead: a missing key or id 0 opens the player's profile, id 42 opens
            // profile 42.
            long userId = content.GetLong("id", -1);
            GameClient.Instance.RequestUserProfile(userId <= 0L ? GameClient.Instance.GetPlayerTalsavikId() : userId, null);
        }

        private static void ProcessOpenRanking(Hashtable content, Hashtable data)
        {
            GameClient.Instance.RequestRankingStatus();
        }

        private static void ProcessOpenFreecoins(Hashtable content, Hashtable data)
        {
            GameController.GetCurrentScene().Map(currentScene => currentScene.OpenPopup<PopupFreeCoins>());
        }

        private static void ProcessMetro(Hashtable content, Hashtable data)
        {
            //NOT USED    
        }

        private static void ProcessTheme(Hashtable content, Hashtable data)
        {
            string theme = content.GetString("theme", string.Empty);
            // An empty or missing theme leaves the current theme unchanged.
            if (!theme.IsEmpty())
            {
                ThemeManager.Instance.UpdateTheme(theme);
            }
        }

        private static void ProcessMinigame(Hashtable content, Hashtable data)
        {
            //NOT USED
        }

        private static void ProcessLink(Hashtable content, Hashtable data)
        {
            List<string> URIs = content.GetList("URI", new List<string>());
            List<string> targets = content.GetList("target", new List<string>());
            bool webView = content.GetBool("webView", false);
            Hashtable uriData = data.GetHash("uri_data", new Hashtable());
            // The index into the URI list comes from data's uri_data table and defaults to 0.
            int uri = uriData.GetInt("uri", 0);

            // An index outside 0..Count-1 falls back to the first address: with three URIs, uri 5
            // or -1 opens URIs[0], while uri 2 opens URIs[2].
            string URI = (uri < 0 || uri > URIs.Count - 1) ? URIs[0] : URIs[uri];
            // webView defaults to false, so the external browser is used unless the content asks
            // for the in-app view.
            if (webView)
            {
                Utils.OpenInWebView(URI);
            }
            else
            {
                Utils.OpenInBrowser(URI);
            }
        }

        private static void ProcessGame(Hashtable content, Hashtable data)
        {
            //NOT USED
        }

        private static void ProcessFastpromo(Hashtable content, Hashtable data)
        {
            //NOT USED
        }

        private static void ProcessDeleteCurrency(Hashtable content, Hashtable data)
        {
            string reason = content.GetString("reason", string.Empty);
            long tip = content.GetLong("tip", 0L);
            // The currency arrives as an integer and is cast straight to CurrencyType, so a
            // missing key yields enum value 0; reason and tip default to empty and 0.
            CurrencyType currency = (CurrencyType) content.GetInt("currency", 0);

            GameClient.Instance.RequestDeleteCurrency(reason, tip, currency);
        }

        private static void ProcessShare(Hashtable content, Hashtable data)
        {
            //NOT USED
        }

        private static void ProcessReconnect(Hashtable content, Hashtable data)
        {
            // When the current scene tests true, it performs the travel to EntryScene itself;
            // otherwise the static Traveler goes there with the default configuration, so the
            // reconnect does not depend on a scene being present.
            var currentScene = GameController.GetCurrentScene();
            if (currentScene)
            {
                currentScene.TravelToScene("EntryScene");
            }
            else
            {
                Traveler.TravelToScene(Traveler.TravelConfig.Default("EntryScene"));
            }
        }

        private static void ProcessReload(Hashtable content, Hashtable data)
        {
            Debug.Log("NotImplemented");
        }

        /// <summary>
        /// Builds one log line under the Campaigns category. Entries are written as key:value with
        /// no separator between pairs, e.g. a table with a=1 and b=2 gives a:1b:2 in the table's
        /// enumeration order; a null table is written as null.
        /// </summary>
        private static void LogCommand(string name, Hashtable content, Hashtable data)
        {
            StringBuilder contentLog = new StringBuilder();
            if (content != null)
            {
                foreach (DictionaryEntry keyPair in content)
                {
                    contentLog.AppendFormat("{0}:{1}", keyPair.Key, keyPair.Value);
                }
            }
            else
            {
                contentLog.Append("null");
            }

            StringBuilder dataLog = new StringBuilder();
            if (data != null)
            {
                foreach (DictionaryEntry keyPair in data)
                {
                    dataLog.AppendFormat("{0}:{1}", keyPair.Key, keyPair.Value);
                }
            }
            else
            {
                dataLog.Append("null");
            }

            PSLog.L(CommonLogCategories.Campaigns)($":CampaignCommandProcessor: Received command {name} with params: content [{contentLog.ToString()}] data [{dataLog.ToString()}]");
        }

#region PURCHASE
	    private static void PurchaseCommonSucceedCallback(string result, PaymentReceipt receipt) 
	    {
	        Debug.Log(":PURCHASE: starter pack => " + result);
	    }
#endregion
    }
}
