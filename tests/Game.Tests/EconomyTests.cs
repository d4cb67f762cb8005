/*
 * Drives Player1 in a GameSession through the lobby's store, payment methods, gifts and offers.
 * Each test checks the screens, read through Player.Show, and the account the server stores. Lobby
 * builds each session and can change the server's data first, then restart so the app starts on
 * it. Account reads the server's own record, so balance assertions test what was stored, not what
 * the client shows. Gifts reach the client only when Ping sends the lobby ping, so tests that give
 * a gift ping afterwards. Each test disposes its session with using, which stops the server and
 * deletes the session folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    // J30-J35: the store and its payment systems (all unpaid), currency feedback, the no-ads offer, gifts and daily rewards.
    // Player1 starts with 5,000 coins and 20 credits.
    public class EconomyTests
    {
        /// <summary>
        /// Error text a declined or unpaid purchase leaves; several payment paths below wait for
        /// it.
        /// </summary>
        const string Failed = "The purchase could not be completed.";

        // Player1 in the lobby, the tutorial tapped through; setUp changes the server's data before the app starts over.
        static GameSession Lobby(Action<GameSession> setUp = null)
        {
            var session = new GameSession();
            // The setUp edits go to the server's data before Restart, so the restarted app logs in
            // against the changed data. Without setUp, the session logs in on its first start.
            if (setUp != null)
            {
                setUp(session);
                session.Restart();
            }
            session.LogIn("player1");
            session.FinishTutorial();
            return session;
        }

        /// <summary>
        /// Single throws unless exactly one account is named player1.
        /// </summary>
        static GameServer.Account Account(GameSession session) => session.Server.Data.Users.Single(a => a.Username == "player1");

        /// <summary>
        /// Popups are cloned prefabs, so the name check adds "(Clone)". The text may appear
        /// anywhere on screen, not only in the popup.
        /// </summary>
        static bool Shows(GameSession session, string popup, string text) =>
            session.Popup?.name == popup + "(Clone)" && session.Player.Show().Contains(text);

        // The lobby's ping, due every minute, tells of the gifts the server holds.
        static void Ping() => GameClient.Get().SendLobbyPing();

        static void OpenCoinsStore(GameSession session)
        {
            session.Tap("EconomyInfo/ButtonCoins");
            // The store's first band is built after the tap, so the taps that follow wait for it
            // here.
            session.WaitFor(() => session.Player.Find("Band0/StoreBandWidget(Clone)") != null);
        }

        [SessionFact]
        public void StoreShowsTheDeclinedPurchaseAndCreditsNothing()
        {
            using (var session = Lobby())
            {
                OpenCoinsStore(session);
                // The balance label fills in after the bands appear; 5,000 is Player1's starting
                // coins.
                session.WaitFor(() => session.Player.Show().Contains("LabelActualBalanceValue: 5,000"));
                var screen = session.Player.Show();
                Assert.Contains("LabelTitle: Coins", screen);
                Assert.Contains("LabelValue: 18,000", screen);
                Assert.Contains("LabelPrice: $0.99", screen);

                session.Tap("Band0/StoreBandWidget(Clone)");
                session.WaitFor(() => Shows(session, "PopupError", Failed));
                session.WaitFor(() => !session.Player.Show().Contains("PopupLoading"));
                Assert.Contains("PopupStore(Clone)", session.Player.Show());
                Assert.Equal(5000, Account(session).Coins);
            }
        }

        [SessionFact]
        public void PaidPurchaseTheServerRefusesIsKeptForVerification()
        {
            using (var session = Lobby())
            {
                UnityPurchasing.StandInFailureReason = null;
                OpenCoinsStore(session);
                session.Tap("Band0/StoreBandWidget(Clone)");
                session.WaitFor(() => Shows(session, "PopupGeneric", "Your purchase could not be verified."));
                Assert.Contains("Purchase verification", session.Player.Show());
                Assert.Single(StoreController.Instance.GetPendingReceipts());
                Assert.Equal(5000, Account(session).Coins);

                // The same product can't be bought again while its receipt waits.
                session.Tap("PopupGeneric(Clone)/ButtonClose");
                session.WaitFor(() => Shows(session, "PopupError", Failed));
                session.Tap("PopupError(Clone)/ButtonClose");
                session.WaitFor(() => session.Popup?.name == "PopupStore(Clone)");
                // A second tap on the same band, while that receipt is pending, gets the
                // still-being-verified message, and the coins stay at 5,000.
                session.Tap("Band0/StoreBandWidget(Clone)");
                session.WaitFor(() => Shows(session, "PopupGeneric", "A previous purchase of this product is still being verified."));
                Assert.Equal(5000, Account(session).Coins);
            }
        }

        [SessionFact]
        public void BoaCompraIsOfferedInBrazilAndOpensItsCheckout()
        {
            // The country is set through setUp so the app restarts with it; the payment method
            // popup then offers BoaCompra next to Google Play.
            using (var session = Lobby(s => Account(s).Country = "BR"))
            {
                // Cleared first, so the checkout URL the test looks for can only come from this
                // tap.
                Application.OpenedUrls.Clear();
                OpenCoinsStore(session);
                session.Tap("Band0/StoreBandWidget(Clone)");
                session.WaitFor(() => Shows(session, "PopupPaymentMethod", "Label: BoaCompra"));
                Assert.Contains("Label: Google Play", session.Player.Show());
                // ButtonB opens the BoaCompra checkout URL and returns to the store. The last URL
                // carries pack=2, and nothing is credited.
                session.Tap("PopupPaymentMethod(Clone)/ButtonB");
                session.WaitFor(() => Application.OpenedUrls.Any(url => url.Contains("/api/boacompra/checkout/")) && session.Popup?.name == "PopupStore(Clone)");
                Assert.Contains("pack=2", Application.OpenedUrls.Last());
                Assert.Equal(5000, Account(session).Coins);
            }
        }

        [SessionFact]
        public void FortumoComesBackUnpaidAndTrialPayOpensItsOfferWall()
        {
            var storeExceptions = new List<string>();
            // Collects exceptions whose stack trace runs through StoreController, so a Fortumo
            // failure that only logs still fails the test.
            Application.LogCallback onLog = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception && stackTrace.Contains("StoreController"))
                    storeExceptions.Add(condition);
            };
            Application.logMessageReceived += onLog;
            using (var session = Lobby())
            {
                OpenCoinsStore(session);
                session.Tap("PopupStore(Clone)/ButtonBuyFortumo");
                session.WaitFor(() => Shows(session, "PopupError", Failed));
                // Removed before the asserts so that later logging can't add to the list.
                Application.logMessageReceived -= onLog;
                Assert.Empty(storeExceptions);
                Assert.Contains("PopupStore(Clone)", session.Player.Show());

                session.Tap("PopupError(Clone)/ButtonClose");
                session.WaitFor(() => session.Popup?.name == "PopupStore(Clone)");
                session.Tap("PopupStore(Clone)/ButtonBuyTrialPay");
                Assert.Contains("coins", TrialPay.OpenedTouchpoints);
                Assert.Equal(5000, Account(session).Coins);
            }
        }

        [SessionFact]
        public void DailyGiftIsCollectedAndTheCoinsCountUp()
        {
            using (var session = Lobby())
            {
                // The ping collects the daily gift of 200: 5,000 + 200 = 5,200 on the label and on
                // the server, and the gift list ends empty.
                Ping();
                session.WaitFor(() => Shows(session, "PopupCoinsAdded", "LabelAmount: +200"));
                session.WaitFor(() => session.Player.Show().Contains("LabelNumCoins: 5,200"));
                Assert.Equal(5200, Account(session).Coins);
                Assert.Empty(Account(session).Gifts);
            }
        }

        [SessionFact]
        public void PointsReceivedShowExpAddedAndTheLevelBar()
        {
            using (var session = Lobby())
            {
                // A server-side gift of 250 points; the popup shows only after the next ping, and
                // the total label is expected to read 1,750.
                var points = new SFSObject();
                points.PutInt("t", 2);
                points.PutUtfString("de", "lobby.points");
                points.PutInt("int", 250);
                session.Server.Give(Account(session), "give.admin", points);
                Ping();
                session.WaitFor(() => session.Player.Find("PopupExpAdded(Clone)") != null && session.Player.Show().Contains("LabelAmount: +250"));
                session.WaitFor(() => session.Player.Show().Contains("LabelTotalPoints: 1,750"));
                Assert.Contains("levelUpPercentage: 75%", session.Player.Show());
            }
        }

        static void GiveMysteryPrize(GameSession session)
        {
            // A gift named wof.mysteryprize holding 2 credits, sent through the server.
            var credits = new SFSObject();
            credits.PutInt("t", 2);
            credits.PutUtfString("de", "lobby.credits");
            credits.PutInt("int", 2);
            session.Server.Give(Account(session), "wof.mysteryprize", credits);
        }

        // The daily gift (J35) is collected first, so that only the mystery prize is left.
        static void CollectDailyGift(GameSession session)
        {
            // Waits for 5,200 and no open popup, so the daily gift's popup can't be mistaken for
            // the next one.
            Ping();
            session.WaitFor(() => session.Player.Show().Contains("LabelNumCoins: 5,200") && session.Popup == null);
        }

        [SessionFact]
        public void RejectedGiftLeavesTheBalance()
        {
            using (var session = Lobby())
            {
                // Closing the mystery popup leaves the gift on the server. Deleting its inbox row
                // removes it, and credits stay at the starting 20 rather than 22.
                CollectDailyGift(session);
                GiveMysteryPrize(session);
                Ping();
                session.WaitFor(() => Shows(session, "PopupSystem", "Mystery prize!"));
                session.Tap("PopupSystem(Clone)/ButtonClose");
                session.WaitFor(() => session.Popup == null);
                Assert.Single(Account(session).Gifts);

                // The gift waits in the inbox; deleting its row turns it down.
                session.Tap("ButtonInbox");
                session.Tap("WidgetMessageBar0/ButtonDelete");
                session.WaitFor(() => Account(session).Gifts.Count == 0);
                Assert.Equal(20, Account(session).Credits);
            }
        }

        [SessionFact]
        public void AdWatchedInTheLobbyOffersTheNoAdsPack()
        {
            using (var session = Lobby(s =>
            {
                // The global properties are parsed into a JsonNode so that one key, idle_ad_timer,
                // can be set to 5 and written back as a JsonElement. With ShowPubli on, the no-ads
                // popup then opens without a tap, and the idle touchpoint is recorded.
                Account(s).ShowPubli = true;
                var globals = JsonNode.Parse(s.Server.Data.GlobalProperties["global_properties"].GetRawText());
                globals["idle_ad_timer"] = 5;
                s.Server.Data.GlobalProperties["global_properties"] = JsonSerializer.SerializeToElement(globals);
            }))
            {
                session.WaitFor(() => session.Popup?.name == "PopupNoAds(Clone)");
                Assert.Contains("idle", TrialPay.OpenedTouchpoints);
                var screen = session.Player.Show();
                Assert.Contains("LabelValue: 5,000", screen);
                Assert.Contains("LabelPrice: $0.99", screen);
            }
        }

        // Player2 has a coins limit in the data file.
        [SessionFact]
        public void CoinsLimitShowsTheLockButtonInTheLobbyAndTheGame()
        {
            using (var session = new GameSession())
            {
                // Player2 logs in directly, since Lobby always logs in Player1.
                session.LogIn("player2");
                session.FinishTutorial();
                // The lock button sits in the lobby's coin grid; its Buy leads to the coins store.
                // After the store closes, the same button is looked for in the game scene.
                session.Tap("GridCoins/ButtonLockCoins");
                session.WaitFor(() => Shows(session, "PopupSystem", "You have reached the coin limit."));
                session.Tap("PopupSystem(Clone)/ButtonBuy");
                session.WaitFor(() => session.Popup?.name == "PopupStore(Clone)" && session.Player.Show().Contains("LabelTitle: Coins"));
                session.Tap("PopupStore(Clone)/ButtonClose");
                session.Tap("ButtonPlayNow");
                session.Tap("PopupPlayNow(Clone)/ButtonPlay");
                session.WaitFor(() => session.Scene == "GameScene" && session.Player.Find("GridCoins/ButtonLockCoins") != null);
            }
        }

        [SessionFact]
        public void BuyingAnItemWithoutEnoughCoinsLeadsToTheCoinsStore()
        {
            // Coins are set to 100 before the restart.
            using (var session = Lobby(s => Account(s).Coins = 100))
            {
                // Creating a game first shows a Facebook reminder, which is closed before the
                // create popup is used.
                session.Tap("ButtonCreateGame");
                session.WaitFor(() => Shows(session, "PopupSystem", "Log in with Facebook"));
                session.Tap("PopupSystem(Clone)/ButtonClose");
                session.WaitFor(() => session.Popup?.name == "PopupCreateGame(Clone)");
                session.Tap("PopupCreateGame(Clone)/ImagePrivateGame/CheckBox");
                session.Tap("PopupCreateGame(Clone)/ButtonCreate");
                // The refusal leaves the coins at 100 and the inventory empty; Buy then opens the
                // coins store.
                session.WaitFor(() => Shows(session, "PopupSystem", "You don't have enough coins."));
                Assert.Equal(100, Account(session).Coins);
                Assert.Empty(Account(session).Inventory);

                session.Tap("PopupSystem(Clone)/ButtonBuy");
                session.WaitFor(() => session.Popup?.name == "PopupStore(Clone)" && session.Player.Show().Contains("LabelTitle: Coins"));
            }
        }
    }
}
