/*
 * Plays wheel games end to end. Player1 uses the app's screens in a GameSession, and Player2 is a
 * Rival on a raw Sfs2X connection that each test drives command by command. Table sets the
 * server's wheel, phrase and player count before login, seats both players, and reads the game's
 * progress from the room variables the Rival receives. State and Turn come from the bytes of the
 * status's st array, and Points and Wilds from playersStatus. Table.Until pumps the Rival's events
 * on every frame, so those reads stay current while the app runs. Commands that belong to a turn
 * carry the room's step as sp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J12-J29: from the lobby to the end of a WOF game. Player1 plays through the game's own screens; Player2 (the rival)
    // sits at the same table on a plain Sfs2X session driven by the test. The server's wheel and phrase are set per test.
    public class GameTests
    {
        /// <summary>
        /// Game states as Rival.State reports them. RandomPrizeAsksAndTheAnswerPlaysIt checks state
        /// 3 as a plain number.
        /// </summary>
        const int Choose = 1, ChooseConsonant = 2, ChooseWild = 4, EndTurn = 5, Finish = 6, Resolve = 7;

        [SessionFact]
        public void PlayNowSeatsThePlayerInAWaitingRoom()
        {
            // Play now with nobody else joining leaves Player1 alone in the waiting popup,
            // labelled as an individual English game.
            using var session = new GameSession();
            session.LogIn("player1");
            session.FinishTutorial();
            session.Tap("ButtonPlayNow");
            session.Tap("PopupPlayNow(Clone)/ButtonPlay");
            session.WaitFor(() => session.Scene == "GameScene" && session.Popup?.name == "PopupWaitingUsers(Clone)" && session.Player.Show().Contains("LabelNickname: Player1"));
            Assert.Contains("LabelTypeValue: Individual - English", session.Player.Show());
        }

        [SessionFact]
        public void CreatedGameWaitsForPlayersAndStartsWhenTheOwnerAsks()
        {
            // With seat: false, Table stops after login, so the game is made here with Create.
            using var t = new Table(seat: false);
            // Three-player created games are private (GameMode.ThreePlayersOnlyInPrivate): Player2 joins by the room's name.
            t.Create("CheckBoxPlayers3");
            t.Until(() => t.Shows("LabelPlayersValue: 3"));
            t.Until(() => t.Find("PopupWaitingUsers(Clone)/ButtonStart") != null && t.Screen.Contains("LabelNickname: Player2"));
            t.Tap("PopupWaitingUsers(Clone)/ButtonStart");
            // The owner's start sends game.start to Player2, and Player2's confirm is needed
            // before the first Choose state.
            t.Until(() => t.Rival.Received.Any(r => r.Key == "game.start"));
            t.Rival.Send("game.confirm", Params("confirm", true));
            t.Until(() => t.State == Choose && t.Session.Popup?.name != "PopupWaitingUsers(Clone)");
        }

        [SessionFact]
        public void GameSceneSetsTheTableForTheRound()
        {
            using var t = new Table();
            var screen = t.Screen;
            Assert.Contains("LabelTopic: Movies", screen);
            Assert.Contains("LabelLang: Panel in English", screen);
            Assert.Contains("LabelName: Player2", screen);
            // "STAR WARS" on the board: 8 letter tiles hidden, the word gap solid.
            Assert.Equal(8, t.Tiles().Count(tile => tile.BasicCharacter == "" && !tile.IsSolid));
        }

        [SessionFact]
        public void FastGameEndsTheTurnAfterOneSpin()
        {
            using var t = new Table(seat: false);
            t.Create("ImageFastGame/CheckBox");
            // The fast game option gives a single spin. The later check compares positions: the
            // start of the pass-turn spline and ButtonPassTurnEnd coincide once the end-turn panel
            // is in.
            t.Spin();
            t.Pick("S");
            // Out of spins: the end-turn panel (buy vowel, solve, pass) instead of the play button.
            t.Until(() => t.State == Choose && t.Find("PassTurnButtonSpline/P1").transform.position == t.Find("ButtonPassTurnEnd").transform.position);
            t.Tap("ButtonPassTurnEnd");
            // Passing hands the turn to seat 1, Player2, and the speaker announces Player2's turn.
            t.Until(() => t.Turn == 1 && t.State == Choose);
            t.Until(() => t.Shows(Say("WOFSpeaker.RivalTurnStart", "Player2")));
        }

        [SessionFact]
        public void StoreWithoutPrivateGameAndVowelItemsStillCreatesAndPlaysTheGame()
        {
            // The create-game popup opens without the private game's item, and the turn's vowel button without the vowel's.
            using var t = new Table(seat: false, setUp: s => s.Server.Data.Items = JsonSerializer.SerializeToElement(s.Server.Data.Items.EnumerateArray()
                .Where(item => !new[] { "lobby.private.game", "wof.vowel" }.Contains(item.GetProperty("equipmentTypes")[0].GetString()))));
            // setUp drops the items whose first equipment type is the private game or the vowel,
            // and writes the rest back as a JSON array.
            t.Create("ImageFastGame/CheckBox");
            int boardExceptions = 0;
            // Counts exceptions whose stack trace runs through WOFBoard while the turn plays, so a
            // missing item that only logs still fails.
            Application.LogCallback onLog = (condition, stackTrace, type) => boardExceptions += type == LogType.Exception && stackTrace.Contains("WOFBoard") ? 1 : 0;
            Application.logMessageReceived += onLog;
            t.Play();
            Application.logMessageReceived -= onLog;
            Assert.Equal(0, boardExceptions);
        }

        [SessionFact]
        public void RivalsTurnPlaysOnThePlayersTable()
        {
            using var t = new Table();
            t.Spin();
            // B is not in STAR WARS, so the turn passes to Player2 (Turn 1).
            t.Pick("B");
            t.Until(() => t.Turn == 1 && t.State == Choose);
            // Player2's spin and consonant go out with the room's step. STAR WARS has one T, worth
            // the Table's default 500, so 500 points show.
            t.Rival.Send("wheel.spin", Params("powerSpin", 3), true);
            t.Until(() => t.State == ChooseConsonant);
            t.Rival.Send("wheel.selectConsonant", Params("solution", "T"), true);
            t.Until(() => t.Revealed("T") > 0 && t.Shows("LabelNumPoints: 500"));
        }

        [SessionFact]
        public void SpinningStopsTheWheelOnTheServersPrize()
        {
            using var t = new Table();
            // A strong spin (3 turns and more) makes all its turns though the prize comes at once.
            bool spinMax = false;
            // OnSpinMax is watched before the spin, which starts once the knob is past 0.6 of the
            // gauge.
            t.Find("Roulette").GetComponent<WOFRoulette>().OnSpinMax += () => spinMax = true;
            t.Spin(knob: 0.6f);
            // Table's wheel holds 24 slots of 500 points, so the server's last spin must read 500.
            Assert.Equal(500, t.Rival.Status.GetSFSObject("lastSpin").GetInt("amount"));
            t.Until(() => t.Find("LetterChooser/LetterS") != null && t.Shows(Say("WOFSpeaker.ChooseConsonant", Say("WOFSpeaker.Prize.Points", 500))) && spinMax);
        }

        [SessionFact]
        public void ConsonantRevealsItsTilesAndScores()
        {
            using var t = new Table();
            // STAR WARS has two S tiles at 500 each: 2 × 500 = 1,000.
            t.Spin();
            t.Pick("S");
            t.Until(() => t.State == Choose && t.Revealed("S") == 2);
            Assert.Equal(1000, t.Points(0));
            t.Until(() => t.Shows("LabelNumPoints: 1,000"));
        }

        [SessionFact]
        public void VowelCostsPointsAndIsRevealed()
        {
            using var t = new Table();
            t.Spin();
            t.Pick("S");
            t.Until(() => t.State == Choose);
            // After the consonant's 1,000, buying A leaves 750, so the vowel costs 250 here; A
            // also fills two tiles.
            t.Play();
            t.Tap("ButtonBuyVowel");
            t.Pick("A");
            t.Until(() => t.Revealed("A") == 2);
            Assert.Equal(750, t.Points(0));
        }

        [SessionFact]
        public void VowelWithoutEnoughPointsIsBoughtAsAnItem()
        {
            using var t = new Table();
            // With no points, the vowel is paid as an item: points stay at 0 and one credit is
            // spent.
            int credits = t.Account("player1").Credits;
            t.Play();
            t.Tap("ButtonBuyVowel");
            t.Pick("A");
            t.Until(() => t.Revealed("A") == 2);
            Assert.Equal(0, t.Points(0));
            Assert.Equal(credits - 1, t.Account("player1").Credits);
        }

        [SessionFact]
        public void MovesOutOfRuleAreRefused()
        {
            using var t = new Table();
            t.Spin();
            t.Pick("S");
            t.Until(() => t.State == Choose);
            // Player1 spins again and picks the S already revealed; the turn passes to Player2 and
            // the points stay at 1,000.
            t.Spin();
            t.Pick("S");
            t.Until(() => t.Turn == 1 && t.State == Choose);
            Assert.Equal(1000, t.Points(0));
            // The rival, without points, may not buy a vowel.
            t.Rival.Send("wheel.selectVowel", Params("solution", "A"), true);
            t.Until(() => t.Rival.Received.Any(r => r.Key == "message" && r.Value.GetInt("id") == 5));
            Assert.Empty(t.Rival.Status.GetUtfStringArray("usedVowelsPanel"));
        }

        [SessionFact]
        public void WildKeepsTheTurnAfterABankrupt()
        {
            // prizeType 0 keeps the data file's wheel, and the admin account can set the next
            // prize through WOFCheatManager.SendNextPrize. After the first cheat, the spin's prize
            // type reads 4 and picking S earns one wild.
            using var t = new Table("admin", prizeType: 0);
            WOFCheatManager.SendNextPrize(10);
            t.Spin();
            Assert.Equal(4, t.Rival.Status.GetSFSObject("lastSpin").GetInt("prizeType"));
            t.Pick("S");
            t.Until(() => t.State == Choose && t.Wilds(0) == 1);
            t.Dismiss();
            // The next cheat prize puts the game in ChooseWild; the popup's Buy spends the wild
            // and Player1 keeps the turn.
            WOFCheatManager.SendNextPrize(2);
            t.Spin();
            Assert.Equal(ChooseWild, t.State);
            t.Until(() => t.Session.Popup?.name == "PopupSystem(Clone)" && t.Shows(Locales.Instance.Get("WOFGame.ChooseWild.Message")));
            t.Tap("PopupSystem(Clone)/ButtonBuy");
            t.Until(() => t.State == Choose && t.Turn == 0 && t.Wilds(0) == 0);
        }

        [SessionFact]
        public void SolvingThePanelWinsTheRound()
        {
            using var t = new Table();
            t.Spin();
            t.Pick("S");
            t.Until(() => t.State == Choose);
            t.Play();
            t.Tap("ButtonSolvePanel");
            t.Accept();
            t.Until(() => t.State == Resolve);
            // The six letters fill the six hidden tiles in order, so S-TOR-WOR-S reads STORWORS.
            // The answer is wrong, and the turn goes to Player2.
            foreach (var letter in "TORWOR")
                t.Pick(letter.ToString());
            t.Tap("ButtonLetterChooser");
            t.Until(() => t.State == EndTurn);
            Assert.Equal("STORWORS", string.Concat(t.Rival.Status.GetUtfStringArray("lastSolution")).Replace(" ", ""));
            t.Until(() => t.Turn == 1);
            // Player2 passes straight back with nextTurn, with its step attached.
            t.Rival.Send("wheel.nextTurn", null, true);
            t.Until(() => t.Turn == 0 && t.State == Choose);
            t.Play();
            t.Tap("ButtonSolvePanel");
            t.Accept();
            t.Until(() => t.State == Resolve);
            // TARWAR completes STARWARS. Player2 receives the w command holding [0], and all 8
            // letter tiles show.
            foreach (var letter in "TARWAR")
                t.Pick(letter.ToString());
            t.Tap("ButtonLetterChooser");
            t.Until(() => t.State == Finish && t.Rival.Received.Any(r => r.Key == "w"));
            Assert.Equal(new[] { 0 }, t.Rival.Received.Last(r => r.Key == "w").Value.GetIntArray("w"));
            t.Until(() => t.Tiles().Count(tile => tile.BasicCharacter != "" && !tile.IsSolid) == 8);
        }

        [SessionFact]
        public void MysteryPrizeUnderARevealedTileIsGiven()
        {
            // mystery keeps the data file's mystery prizes, and the MysteryPrize object must sit
            // under a board tile. A single Z pick reveals every tile of Zzz Zzz.
            using var t = new Table(phrase: "Zzz Zzz", mystery: true);
            t.Until(() => t.Find("MysteryPrize").transform.parent.GetComponent<WOFBoardTile>() != null);
            long coins = t.Account("player1").Coins;
            t.Spin();
            t.Pick("Z");
            t.Until(() => t.Session.Popup?.name == "PopupSystem(Clone)" && t.Shows(Locales.Instance.Get("Gifts.Title.wof.mysteryprize")));
            t.Tap("PopupSystem(Clone)/ButtonBuy");
            // The prize may be coins or credits, so a rise in either counts; 20 is Player1's
            // starting credits.
            t.Until(() => t.Account("player1").Coins > coins || t.Account("player1").Credits > 20);
        }

        [SessionFact]
        public void SuperForceIsBoughtWithCoins()
        {
            using var t = new Table();
            long coins = t.Account("player1").Coins;
            t.Play();
            // The unlock costs 100 coins. It is stored in PlayerPrefs under game.wof.superforce,
            // and the bar's background switches to the full sprite.
            t.Tap("PowerBar/ButtonUnlockSuperPower");
            t.Until(() => PlayerPrefs.GetInt("game.wof.superforce", 0) == 1);
            Assert.Equal(coins - 100, t.Account("player1").Coins);
            Assert.Equal("bar-full", t.Find("PowerBar/SpriteBackGround").GetComponent<tk2dSprite>().CurrentSprite.name);
        }

        [SessionFact]
        public void HintItemShowsTheHint()
        {
            using var t = new Table();
            // The hint is not shown until bought; the timer label is checked before the purchase
            // and again a second after it.
            Assert.DoesNotContain("LabelHint: Galaxy", t.Screen);
            Assert.Contains("LabelTimer: ", t.Screen);
            t.Tap("ButtonUnlockHint");
            t.Until(() => t.Shows("LabelHint: Galaxy"));
            // the purchase's new values leave the turn's countdown on screen
            t.Session.Player.Wait(1);
            Assert.Contains("LabelTimer: ", t.Screen);
        }

        [SessionFact]
        public void PalomaTellsATipForCoins()
        {
            using var t = new Table();
            long coins = t.Account("player1").Coins;
            // A tip costs 900 coins; any of the three tip messages counts.
            t.Tap("ButtonTips");
            t.Until(() => Enumerable.Range(1, 3).Any(i => t.Shows(Locales.Instance.Get("PalomaTips.Messages." + i))));
            Assert.Equal(coins - 900, t.Account("player1").Coins);
        }

        [SessionFact]
        public void AwayAndInfoButtons()
        {
            using var t = new Table();
            // The away button opens the manual-absence popup and Ready closes it; the info button
            // then shows the game's type.
            t.Tap("ButtonAway");
            t.Until(() => t.Session.Popup?.name == "PopupManualAbsent(Clone)");
            t.Tap("ButtonReady");
            t.Until(() => t.Session.Popup == null);
            t.Tap("ButtonInfo");
            t.Until(() => t.Session.Popup?.name == "PopupGameInfo(Clone)" && t.Shows("LabelType: Individual game"));
        }

        [SessionFact]
        public void RandomPrizeAsksAndTheAnswerPlaysIt()
        {
            // SendNextPrize(13) makes the spin end in state 3 with a question popup. The popup is
            // still open 4 seconds later, and closing it returns to Choose so the player can spin
            // again.
            using var t = new Table("admin", prizeType: 0);
            WOFCheatManager.SendNextPrize(13);
            t.Spin();
            Assert.Equal(3, t.State);
            t.Until(() => t.Session.Popup?.name == "PopupSystem(Clone)" && t.Shows(Locales.Instance.Get("WOFGame.ChooseRandom.Message")));
            // the question stays past the wheel's stop until the player answers
            t.Session.Player.Wait(4);
            Assert.Equal("PopupSystem(Clone)", t.Session.Popup?.name);
            t.Tap("PopupSystem(Clone)/ButtonClose");
            t.Until(() => t.State == Choose);
            t.Spin();
        }

        [SessionFact]
        public void BackKeyInAGameAsksToLeave()
        {
            using var t = new Table();
            // The back key inside a game opens the exit question.
            t.Session.Player.Back();
            t.Until(() => t.Session.Popup?.name == "PopupExitGame(Clone)");
        }

        [SessionFact]
        public void WinnerSeesTheResultsAfterTheRivalLeft()
        {
            using var t = new Table(seat: false);
            // Player2 asks for a play-now game first, so Player1's play now joins the same table.
            t.Rival.Send("room.play", Params("lang", "en"));
            t.Tap("ButtonPlayNow");
            t.Tap("PopupPlayNow(Clone)/ButtonPlay");
            t.Until(() => t.State == Choose && t.Turn == 0 && t.Shows("LabelTopic: Movies") && t.Shows("LabelName: Player2"));
            // Player2 disconnects, and from here the game waits only on the app's own buttons and
            // popups. The knob is tapped through PowerBar/ButtonAction rather than Spin, because
            // Spin waits on the room's step.
            t.Rival.Dispose();
            t.Play();
            t.Tap("PowerBar/ButtonAction");
            t.Pick("S");
            t.Play();
            t.Tap("ButtonSolvePanel");
            t.Accept();
            foreach (var letter in "TARWAR")
                t.Pick(letter.ToString());
            t.Tap("ButtonLetterChooser");
            t.Until(() => t.Session.Popup?.name == "PopupWOFEndgame(Clone)" && t.Shows("LabelTitle: " + Locales.Instance.Get("PopupEndGame.Win.TitleLabel")));
            Assert.Contains("LabelAnswer: STAR WARS", t.Screen);
        }

        [SessionFact]
        public void LoserSeesTheEndOfGameAndGoesBackToTheLobby()
        {
            // The Golden Gate Bridge has no S, so Player1's pick passes the turn to Player2.
            using var t = new Table(phrase: "The Golden Gate Bridge");
            t.Spin();
            t.Pick("S");
            t.Until(() => t.Turn == 1 && t.State == Choose);
            // A message left by the lost turn, if one opened, is closed before Player2 plays.
            t.Dismiss();
            t.Rival.Send("wheel.spin", Params("powerSpin", 3), true);
            t.Until(() => t.State == ChooseConsonant);
            t.Rival.Send("wheel.selectConsonant", Params("solution", "T"), true);
            t.Until(() => t.State == Choose);
            t.Rival.Send("wheel.tryResolve", null, true);
            t.Until(() => t.State == Resolve);
            // The solution is sent as one string per character, spaces included.
            var solution = new SFSObject();
            solution.PutUtfStringArray("solution", "THE GOLDEN GATE BRIDGE".Select(c => c.ToString()).ToArray());
            t.Rival.Send("wheel.resolve", solution, true);
            t.Until(() => t.Session.Popup?.name == "PopupWOFEndgame(Clone)" && t.Shows("LabelTitle: " + Locales.Instance.Get("PopupEndGame.Lose.TitleLabel")));
            // the answer keeps the space at the board's line break (GOLDEN / GATE)
            Assert.Contains("LabelAnswer: THE GOLDEN GATE BRIDGE", t.Screen);
            // The end-game exit returns to the lobby.
            t.Tap("PopupWOFEndgame(Clone)/ButtonExit");
            t.Until(() => t.Session.Scene == "LobbyScene");
        }

        [SessionFact]
        public void AdminCheatSolvesAndTheWinnerLevelsUp()
        {
            // The admin account starts with 9900 points. Seven taps on Tile51 reveal the cheats
            // button, and its Solve, confirmed with Buy, ends the game.
            using var t = new Table("admin", points: 9900);
            Assert.Null(t.Find("WOFBoard/ButtonCheats"));
            for (int i = 0; i < 7; i++)
                t.Tap("Board/Tile51");
            t.Until(() => t.Find("WOFBoard/ButtonCheats") != null);
            t.Tap("WOFBoard/ButtonCheats");
            t.Until(() => t.Find("WOFCheatManager(Clone)/ButtonSolve") != null);
            t.Tap("WOFCheatManager(Clone)/ButtonSolve");
            t.Until(() => t.Find("PopupSystem(Clone)/ButtonBuy") != null);
            t.Tap("PopupSystem(Clone)/ButtonBuy");
            t.Until(() => t.State == Finish);
            // Level-up may take up to 30 seconds, more than the default 20.
            t.Until(() => t.Session.Popup?.name == "PopupLevelUp(Clone)", 30);
            Assert.Contains("LabelLevel: 11", t.Screen);
            // back in the lobby, the level star reads the new level
            t.Tap("PopupLevelUp(Clone)/ButtonClose");
            t.Until(() => t.Find("PopupWOFEndgame(Clone)/ButtonExit") != null);
            t.Tap("PopupWOFEndgame(Clone)/ButtonExit");
            // Waits until the level star shows any value, then asserts that it reads 11.
            t.Until(() => t.Session.Scene == "LobbyScene" && t.Shows("levelStarLabel: "));
            Assert.Contains("levelStarLabel: 11", t.Screen);
        }

        [SessionFact]
        public void FreeSuperForceFlagLeavesNothingToBuy()
        {
            using var t = new Table(setUp: s =>
            {
                // free_superforce, under game in the global properties, removes the unlock button
                // and shows the bar as full.
                var globals = JsonNode.Parse(s.Server.Data.GlobalProperties["global_properties"].GetRawText());
                globals["game"]["free_superforce"] = true;
                s.Server.Data.GlobalProperties["global_properties"] = JsonSerializer.SerializeToElement(globals);
            });
            t.Play();
            Assert.Null(t.Find("PowerBar/ButtonUnlockSuperPower"));
            Assert.Equal("bar-full", t.Find("PowerBar/SpriteBackGround").GetComponent<tk2dSprite>().CurrentSprite.name);
        }

        [SessionFact]
        public void PowerUpBoughtInTheGameDoublesTheCoinsWon()
        {
            using var t = new Table(phrase: "Zzz Zzz");
            long coins = t.Account("player1").Coins;
            // Coins x2 costs 300. The test waits for the server's coins to drop by that and the
            // popup to close, then wins with one Z; the end-game screen shows 1,000 coins.
            t.Tap("ButtonPowerUps");
            t.Until(() => t.Session.Popup?.name == "PopupPowerUps(Clone)" && t.Shows("LabelTitle: Coins x2") && t.Shows("LabelTitle: Experience x2"));
            // Rows go from the dearest down: the last one is Coins x2.
            t.Tap("PowerUpWidget(Clone)/ButtonBuy");
            t.Until(() => t.Account("player1").Coins == coins - 300 && t.Session.Popup == null);
            t.Spin();
            t.Pick("Z");
            t.Until(() => t.Session.Popup?.name == "PopupWOFEndgame(Clone)");
            Assert.Contains("LabelCoins: 1,000", t.Screen);
        }

        [SessionFact]
        public void WinnerGamblesTheCoinsWonOnDoubleOrNothing()
        {
            using var t = new Table(phrase: "Zzz Zzz");
            t.Spin();
            t.Pick("Z");
            // This popup's name has no "(Clone)" suffix. Coins are read after the prize is
            // offered, so the assertion expects +500 when 2,000 is offered next and -500 when the
            // prize is lost.
            t.Until(() => t.Session.Popup?.name == "PopupDoubleOrNothing" && t.Shows("LabelNextPrize: 1,000"));
            long coins = t.Account("player1").Coins;
            t.Tap("PopupDoubleOrNothing/ButtonPlay");
            // A coin toss: won, the doubled prize is offered again; lost, it is gone.
            t.Until(() => t.Shows("LabelNextPrize: 2,000") || t.Shows(Locales.Instance.Get("PopupDoubleOrNothing.Lost")));
            Assert.Equal(t.Shows("LabelNextPrize: 2,000") ? coins + 500 : coins - 500, t.Account("player1").Coins);
        }

        /// <summary>
        /// Formats a localized string, so the expected speaker lines follow the active locale.
        /// </summary>
        static string Say(string key, params object[] values) => string.Format(Locales.Instance.Get(key), values);

        /// <summary>
        /// Builds an SFSObject from alternating key and value arguments. Strings, bools and ints
        /// are put with their own type; a value of any other type is skipped.
        /// </summary>
        static ISFSObject Params(params object[] keysAndValues)
        {
            var parameters = new SFSObject();
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                var key = (string)keysAndValues[i];
                switch (keysAndValues[i + 1])
                {
                    case string text: parameters.PutUtfString(key, text); break;
                    case bool flag: parameters.PutBool(key, flag); break;
                    case int number: parameters.PutInt(key, number); break;
                }
            }
            return parameters;
        }

        // Player1 logged in, and with seat, at a two-player play-now table whose first turn is Player1's; the wheel
        // gives one prize (prizeType 0 keeps the data file's wheel) and the round's phrase is "Star Wars"; setUp changes the
        // server's data before the app starts over.
        sealed class Table : IDisposable
        {
            /// <summary>
            /// The account points, player count, phrase, mystery prizes and wheel are written into
            /// the server's data before setUp and login. A points value below 0 leaves the
            /// account's points as they are. With prizeType above 0, the wheel becomes 24 equal
            /// slots of amount and prizeType, so every spin lands on the same prize.
            /// </summary>
            public Table(string user = "player1", int prizeType = 1, int amount = 500, string phrase = "Star Wars", bool seat = true, long points = -1, bool mystery = false,
                Action<GameSession> setUp = null)
            {
                Session = new GameSession();
                var data = Session.Server.Data;
                if (points >= 0)
                    Account(user).Points = points;
                data.Game.Players = 2;
                data.Phrases["en"] = new List<GameServer.Phrase> { new GameServer.Phrase { Topic = "Movies", Hint = "Galaxy", Text = phrase } };
                if (!mystery)
                    data.MysteryPrizes = JsonDocument.Parse("[]").RootElement;
                if (prizeType > 0)
                    data.Wheel = JsonDocument.Parse("[" + string.Join(",", Enumerable.Repeat("{\"amount\":" + amount + ",\"prizeType\":" + prizeType + "}", 24)) + "]").RootElement;
                if (setUp != null)
                {
                    setUp(Session);
                    Session.Restart();
                }
                Session.LogIn(user);
                Session.FinishTutorial();
                // Player2 logs in only after Player1 has reached the lobby and passed the
                // tutorial.
                Rival = new Rival(Session, "player2", "secret2");
                if (!seat)
                    return;
                Tap("ButtonPlayNow");
                Tap("PopupPlayNow(Clone)/ButtonPlay");
                Session.WaitFor(() => Session.Scene == "GameScene");
                // Once Player1 is in the game scene, Player2 asks to play in English. The table is
                // ready when the state is Choose, the play button works and no popup is open.
                Rival.Send("room.play", Params("lang", "en"));
                Until(() => Rival.State == Choose && Enabled("WOFBoard/ButtonPlay") && Session.Popup == null);
            }

            public GameSession Session { get; }

            public Rival Rival { get; }

            public int State => Rival.State;
            /// <summary>
            /// Turn is byte 1 of the st array; byte 0 is the state, which Rival.State lowers by
            /// one.
            /// </summary>
            public int Turn => Rival.Status.GetByteArray("st").Bytes[1];
            /// <summary>
            /// Seat 0 is Player1's entry in playersStatus.
            /// </summary>
            public int Points(int seat) => Rival.Status.GetSFSArray("playersStatus").GetSFSObject(seat).GetInt("points");
            public int Wilds(int seat) => Rival.Status.GetSFSArray("playersStatus").GetSFSObject(seat).GetInt("wilds");
            public GameServer.Account Account(string user) => Session.Server.Data.Users.Single(account => account.Username == user);

            // PopupCreateGame (past its Facebook reminder) with the option ticked, then Player2 joins the game by its name.
            public void Create(string option)
            {
                Tap("ButtonCreateGame");
                Session.WaitFor(() => Session.Popup?.name == "PopupSystem(Clone)");
                Tap("PopupSystem(Clone)/ButtonClose");
                Tap(option);
                Tap("PopupCreateGame(Clone)/ButtonCreate");
                // The join uses the room's name, so the wait makes sure the app's last joined room
                // exists and is a game room.
                Until(() => Session.Scene == "GameScene" && GameClient.Instance.GetLastJoinedRoom()?.IsGame == true);
                Rival.Send("room.join", Params("nameRoom", GameClient.Instance.GetLastJoinedRoom().Name));
            }

            // Answers the dialog on top, if one opened, with its accept button.
            public void Accept()
            {
                // Gives the dialog a fixed second to open; if none opened, nothing is tapped.
                Session.Player.Wait(1);
                if (Session.Popup?.name == "PopupGeneric(Clone)")
                    Tap("PopupGeneric(Clone)/ButtonAccept");
            }

            // Closes the message on top, if one opened.
            public void Dismiss()
            {
                Session.Player.Wait(1);
                if (Session.Popup?.name == "PopupSystem(Clone)")
                    Tap("PopupSystem(Clone)/ButtonClose");
            }

            /// <summary>
            /// Pumps Player2's events on every check, so Received, Status and Step stay current
            /// while waiting.
            /// </summary>
            public void Until(Func<bool> condition, float seconds = 20) => Session.WaitFor(() => { Rival.Pump(); return condition(); }, seconds);
            public string Screen => Session.Player.Show();
            public bool Shows(string text) => Screen.Contains(text);
            public void Tap(string path) => Session.Tap(path);
            public GameObject Find(string path) => Session.Player.Find(path);
            public int Revealed(string letter) => Tiles().Count(tile => tile.BasicCharacter == letter);
            /// <summary>
            /// Every board tile in the scene, letter tiles and solid ones alike.
            /// </summary>
            public List<WOFBoardTile> Tiles() => UnityEngine.Object.FindObjectsOfType(typeof(WOFBoardTile)).Cast<WOFBoardTile>().ToList();

            // The play button: the power bar and the buttons panel (buy vowel, solve) slide in.
            public void Play()
            {
                Until(() => Enabled("WOFBoard/ButtonPlay") && Session.Popup == null);
                Tap("WOFBoard/ButtonPlay");
                // Ready when the knob's button works and the power bar and buttons panel sit at
                // the first point of their splines.
                Until(() => Enabled("PowerBar/ButtonAction") && At("PowerBar", "PowerBarSpline/P1") && At("ButtonsPanel", "ButtonsPanelSpline/P1"));
            }

            // The power bar's knob (once past the knob fraction of the gauge): the spin goes to the server and the wheel stops on its prize.
            public void Spin(float knob = 0)
            {
                Play();
                // knob is compared with the knob's local x; the default 0 taps as soon as it
                // reaches 0.
                Until(() => Find("PowerBar/Knob").transform.localPosition.x >= knob);
                // The step is read before the tap, so the wait ends only on a later step and a
                // state other than Choose.
                int step = Rival.Step;
                Tap("PowerBar/ButtonAction");
                Until(() => Rival.Step > step && Rival.State != Choose);
            }

            Vector3 lastPosition;

            // True once the object stays where it was at the last check (its slide is over).
            bool Settled(string path)
            {
                // lastPosition is shared by all calls, so this returns true only when two calls in
                // a row see the same position. The first call compares with whatever was stored
                // before.
                var position = Find(path).transform.position;
                bool settled = position == lastPosition;
                lastPosition = position;
                return settled;
            }

            /// <summary>
            /// Exact equality, so the slide must have ended precisely on the point.
            /// </summary>
            bool At(string path, string point) => Find(path).transform.position == Find(point).transform.position;

            // A letter of the chooser, once the chooser has slid in.
            public void Pick(string letter)
            {
                // A letter is picked only when it is enabled and the chooser panel has stopped
                // moving.
                Until(() => Enabled("LetterChooser/Letter" + letter) && Settled("LetterChooserPanel"));
                Tap("LetterChooser/Letter" + letter);
            }

            bool Enabled(string path)
            {
                // A missing object, or one without a Button, counts as not enabled.
                var button = Find(path)?.GetComponent<TaldaRio.Button>();
                return button != null && !button.Disabled;
            }

            public void Dispose()
            {
                // Player2 disconnects before the session stops the server.
                Rival.Dispose();
                Session.Dispose();
            }
        }

        // Player2 on a plain Sfs2X client session.
        sealed class Rival : IDisposable
        {
            readonly SmartFox smartFox = new SmartFox();

            public Rival(GameSession session, string user, string password)
            {
                // Every extension response is kept in arrival order as its command and parameters,
                // and is added whenever Pump processes events.
                smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => Received.Add(new KeyValuePair<string, ISFSObject>((string)e.Params["cmd"], (ISFSObject)e.Params["params"])));
                smartFox.Connect("127.0.0.1", session.Server.SocketPort);
                // Each wait pumps events while it polls for the connection and then for the login.
                session.WaitFor(() => { Pump(); return smartFox.IsConnected; });
                // Logs in to the zone named in the server's data.
                smartFox.Send(new LoginRequest(user, password, session.Server.Data.Zone, null));
                session.WaitFor(() => { Pump(); return smartFox.MySelf != null; });
            }

            public List<KeyValuePair<string, ISFSObject>> Received { get; } = new List<KeyValuePair<string, ISFSObject>>();

            /// <summary>
            /// Null until Player2 is in a room with wheelOfFortuneStatus; State is then -1, and
            /// Step is 0 without a step variable.
            /// </summary>
            public ISFSObject Status => smartFox.LastJoinedRoom?.GetVariable("wheelOfFortuneStatus")?.GetSFSObjectValue();
            public int State => Status == null ? -1 : Status.GetByteArray("st").Bytes[0] - 1;
            public int Step => smartFox.LastJoinedRoom?.GetVariable("step")?.GetIntValue() ?? 0;
            public void Pump() => smartFox.ProcessEvents();

            public void Send(string command, ISFSObject parameters = null, bool withStep = false)
            {
                // A null parameters argument sends an empty object, as nextTurn and tryResolve do.
                parameters = parameters ?? new SFSObject();
                // sp carries the room's current step.
                if (withStep)
                    parameters.PutInt("sp", Step);
                smartFox.Send(new ExtensionRequest(command, parameters, smartFox.LastJoinedRoom));
            }

            public void Dispose() => smartFox.Disconnect();
        }
    }
}
