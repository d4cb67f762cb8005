/*
 * Checks the client's wrappers against server payloads built with the SmartFox data API, asserting
 * what each wrapper exposes: game status, wheel prizes, store items and their sort, gifts,
 * benefits, tweet text, debug logging, the DeltaDNA platform parameter and remembered Facebook
 * permissions. Helpers build each payload with only the keys a test needs, so a missing key can
 * stand for an absent price or value. Three tests change shared Unity state: the log callback,
 * Application.platform and Application.persistentDataPath. Each undoes its change itself: it
 * unsubscribes the callback, resets the platform to Android, or deletes its temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using TaldaRio;
using TaldaRio.DeltaDNA;
using TaldaRio.FacebookSDK;
using TaldaRio.Model.Twitter;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The server's data as the client's wrappers read it, built as the server sends it (SmartFox objects), and other plain
    // parts of the client.
    public class WrapperTests
    {
        /// <summary>
        /// A player entry holds only the keys id and points.
        /// </summary>
        static SFSObject Player(int id, int points)
        {
            var status = new SFSObject();
            status.PutInt("id", id);
            status.PutInt("points", points);
            return status;
        }

        static SFSObject Prize(int type, int amount)
        {
            var prize = new SFSObject();
            prize.PutInt("prizeType", type);
            prize.PutInt("amount", amount);
            return prize;
        }

        /// <summary>
        /// The basic panel is always "H _ L _". The status bytes are wrapped in a ByteArray, and
        /// the players go into an SFSArray under playersStatus.
        /// </summary>
        static SFSObject GameStatus(byte[] st, string[] solution, params SFSObject[] players)
        {
            var status = new SFSObject();
            status.PutByteArray("st", new ByteArray(st));
            status.PutUtfStringArray("basicPanel", new[] { "H", "_", "L", "_" });
            status.PutUtfStringArray("lastSolution", solution);
            var list = new SFSArray();
            foreach (var player in players)
                list.AddSFSObject(player);
            status.PutSFSArray("playersStatus", list);
            return status;
        }

        [Fact]
        public void GameStatusReadsStatusBytesAndPanelAgainOnEachUpdate()
        {
            // The solution letters are joined, so {"H", "O", "L", "A"} reads back as "HOLA".
            var status = new WOFGameStatus(GameStatus(new byte[] { 1, 0, 2 }, new[] { "H", "O", "L", "A" }, Player(0, 0)));

            Assert.Equal(new byte[] { 1, 0, 2 }, status.ST);
            Assert.Equal(new[] { "H", "_", "L", "_" }, status.BasicPanel);
            Assert.Equal("HOLA", status.LastSolution);

            // Refreshing with a new object replaces the earlier values. One status byte, an empty
            // solution and two players give ST {3}, an empty string and a count of 2.
            status.Refresh(GameStatus(new byte[] { 3 }, new string[0], Player(0, 0), Player(1, 0)));

            Assert.Equal(new byte[] { 3 }, status.ST);
            Assert.Equal(string.Empty, status.LastSolution);
            Assert.Equal(2, status.PlayerStatusList.Count);
        }

        [Fact]
        public void BestPlayerIsTheOneWithMostPoints()
        {
            // Points 150, 900 and 300 make player 1 the best.
            var status = new WOFGameStatus(GameStatus(new byte[0], new string[0], Player(0, 150), Player(1, 900), Player(2, 300)));

            Assert.Equal(1, status.BestPlayer.Id);
        }

        [Fact]
        public void WheelPrizesKeepTheirTypeAndNestedRandomPrize()
        {
            // A Random prize carries a second prize of its own under randomPrize, here Mul2.
            var random = Prize((int)WOFPrize.PrizeType.Random, 0);
            random.PutSFSObject("randomPrize", Prize((int)WOFPrize.PrizeType.Mul2, 0));
            var wheel = new SFSArray();
            wheel.AddSFSObject(Prize((int)WOFPrize.PrizeType.Points, 500));
            wheel.AddSFSObject(random);
            var persistent = new SFSObject();
            persistent.PutUtfStringArray("consonants", new[] { "B", "C" });
            persistent.PutUtfStringArray("vowels", new[] { "A" });
            persistent.PutSFSArray("wheel", wheel);

            var status = new WOFPersistentStatus(persistent);

            // The consonant strings come back as single characters.
            Assert.Equal(new[] { 'B', 'C' }, status.Consonants);
            Assert.True(status.Wheel[0].IsPoints);
            Assert.Equal(500, status.Wheel[0].Amount);
            Assert.True(status.Wheel[1].IsRandom);
            Assert.True(status.Wheel[1].RandomPrize.IsMul2);
            // A second Random prize with no nested randomPrize is not the same prize as Wheel[1],
            // so a matching type and amount alone are not enough.
            Assert.False(status.Wheel[1].SamePrize(new WOFPrize(Prize((int)WOFPrize.PrizeType.Random, 0))));
        }

        [Fact]
        public void ItemPriceDependsOnTheCurrency()
        {
            var data = new SFSObject();
            data.PutInt("id", 7);
            data.PutInt("costCoins", 300);
            data.PutInt("costCredits", 2);
            // Scope 2 is read as ItemScope.Game.
            data.PutInt("scope", 2);
            var item = new Item(data);
            var coinsOnly = new SFSObject();
            coinsOnly.PutInt("costCoins", 300);

            Assert.Equal(2L, item.GetCost(CurrencyType.Credits));
            Assert.Equal(300L, item.GetCost(CurrencyType.Coins));
            // With both prices set, 2 credits and 300 coins, the lowest currency is Credits.
            Assert.Equal(CurrencyType.Credits, item.GetLowestCurrency());
            Assert.Equal(ItemScope.Game, item.Scope);
            // A missing costCredits key gives null rather than zero.
            Assert.Null(new Item(coinsOnly).GetCost(CurrencyType.Credits));
        }

        /// <summary>
        /// A null argument leaves that price key out of the payload entirely.
        /// </summary>
        static Item Priced(int? coins, int? credits)
        {
            var data = new SFSObject();
            if (coins.HasValue)
                data.PutInt("costCoins", coins.Value);
            if (credits.HasValue)
                data.PutInt("costCredits", credits.Value);
            return new Item(data);
        }

        [Fact]
        public void PowerUpsSortCoinPricesFirstThenTheDearest()
        {
            var creditsOnly = Priced(null, 2);
            var cheap = Priced(300, null);
            var dear = Priced(500, 1);

            // Items with a coin price come first, dearest first (500 before 300), and the
            // credits-only item comes last.
            Assert.Equal(new[] { dear, cheap, creditsOnly }, new[] { creditsOnly, cheap, dear }.OrderBy(item => item, Item.PowerUpPreferedSort()));
        }

        [Fact]
        public void DebugLinesPrintForEnabledCategoriesOnly()
        {
            var lines = new List<string>();
            // Collects the text of every message Unity logs while subscribed.
            Application.LogCallback onLog = (condition, stackTrace, type) => lines.Add(condition);
            Application.logMessageReceived += onLog;
            PSLog.EnableLogCat(CommonLogCategories.Traveler);
            // PSLog.D returns a delegate for the category, and the formatted message is passed to
            // it. Only Traveler is enabled, so only "shown" arrives, prefixed with ":Traveler: ".
            PSLog.D(CommonLogCategories.Traveler)(PSLog.Format("shown"));
            PSLog.D(CommonLogCategories.Campaigns)(PSLog.Format("hidden"));
            // Unsubscribed before the assert, so a failing check leaves no callback adding to this
            // list.
            Application.logMessageReceived -= onLog;
            Assert.Equal(new[] { ":Traveler: shown" }, lines);
        }

        /// <summary>
        /// The payload keys are r for the reason, ag for the amount and rq for the petition flag.
        /// </summary>
        static Gift Gift(string reason, int amount, bool petition)
        {
            var data = new SFSObject();
            data.PutLong("id", 1);
            data.PutUtfString("r", reason);
            data.PutInt("ag", amount);
            data.PutBool("rq", petition);
            return new Gift(data);
        }

        [Fact]
        public void GiftReasonDecidesWhetherItIsAcceptedWithoutAsking()
        {
            var levelUp = Gift("give.levelup", 1, false);
            var mysteryPrize = Gift("wof.mysteryprize", 1, false);
            var unknown = Gift("give.something.new", 0, false);

            // The reason strings map as follows: give.levelup is LevelUp, wof.mysteryprize is
            // WOFMysteryPrize, and an unrecognised string is Unkown.
            Assert.Equal(TaldaRio.Gift.ReasonType.LevelUp, levelUp.Reason);
            Assert.True(levelUp.IsAutoAccept());
            Assert.Equal(TaldaRio.Gift.ReasonType.WOFMysteryPrize, mysteryPrize.Reason);
            // A mystery prize is not accepted without asking, but an unknown reason is.
            Assert.False(mysteryPrize.IsAutoAccept());
            Assert.Equal(TaldaRio.Gift.ReasonType.Unkown, unknown.Reason);
            Assert.True(unknown.IsAutoAccept());
            // The same level-up gift sent with the petition flag set is no longer auto-accepted.
            Assert.False(Gift("give.levelup", 1, true).IsAutoAccept());
        }

        [Fact]
        public void MultiplicatorBenefitsAreToldApartByTheirDescription()
        {
            var data = new SFSObject();
            data.PutInt("t", (int)Benefit.BenefitTypeEnum.Double);
            // The description, not the Double type, marks this benefit as a coins multiplicator,
            // and IsCoins stays false for it.
            data.PutUtfString("de", "Lobby.Multiplicator.Coins");
            data.PutDouble("d", 2.0);
            var benefit = new Benefit(data);

            Assert.True(benefit.IsMultiplicatorCoins());
            Assert.False(benefit.IsCoins());
            Assert.Equal(2.0, benefit.DoubleValue);
        }

        [Fact]
        public void TweetTextKeepsItsWordsWhenAnEntityHasNoText()
        {
            var link = new SFSObject();
            link.PutUtfString("text", "https://t.co/x");
            link.PutUtfString("expandedURL", "https://example.com/a.png");
            link.PutUtfString("displayURL", "example.com/a.png");
            var links = new SFSArray();
            links.AddSFSObject(link);
            // An empty URL entity and an empty media entity sit beside the real link. The text
            // still comes out with the short link replaced by its displayURL.
            links.AddSFSObject(new SFSObject());
            var media = new SFSArray();
            media.AddSFSObject(new SFSObject());
            var tweet = new SFSObject();
            tweet.PutUtfString("text", "Look https://t.co/x");
            tweet.PutSFSArray("urlEntities", links);
            tweet.PutSFSArray("mediaEntities", media);

            Assert.Equal("Look example.com/a.png", new TwitterStatus(tweet).GetText());
        }

        [Fact]
        public void DeltaDNAEventsTellTheDevicePlatform()
        {
            var builder = new deltaDNA.EventBuilder();
            Application.platform = RuntimePlatform.IPhonePlayer;
            try
            {
                // AddPlatformParameter is a private instance method, so it is found and invoked
                // through reflection on a new provider.
                typeof(DeltaDNAProvider).GetMethod("AddPlatformParameter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new DeltaDNAProvider(), new object[] { builder });
            }
            finally
            {
                // Resets the platform even if the call throws, so later tests run as Android.
                Application.platform = RuntimePlatform.Android;
            }
            // The IPhonePlayer platform is reported to DeltaDNA as "IOS".
            Assert.Equal("IOS", builder.Params["platform"]);
        }

        [Fact]
        public void RememberedFacebookScopeIsNotAskedForAgain()
        {
            // A fresh, uniquely named temporary directory means no permission is remembered when
            // the test starts.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            var facebook = new GameObject("Facebook").AddComponent<FacebookController>();
            Assert.True(facebook.ShouldAskForPermission("user_friends,email"));

            // Once the exact scope string has been remembered, asking for it again is no longer
            // needed.
            facebook.RememberScopePermission("user_friends,email");
            Assert.False(facebook.ShouldAskForPermission("user_friends,email"));
            // Deletes the directory and everything in it.
            Directory.Delete(Application.persistentDataPath, true);
        }
    }
}
