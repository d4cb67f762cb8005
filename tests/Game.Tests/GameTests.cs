using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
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
        const int Choose = 1, ChooseConsonant = 2, ChooseWild = 4, EndTurn = 5, Finish = 6, Resolve = 7;

        [Fact]
        public void PlayNowSeatsThePlayerInAWaitingRoom()
        {
            using (var session = new GameSession())
            {
                session.LogIn("player1");
                session.Player.Tap("ButtonPlayNow");
                session.WaitFor(() => session.Player.Find("PopupPlayNow(Clone)/ButtonPlay") != null);
                session.Player.Tap("PopupPlayNow(Clone)/ButtonPlay");
                session.WaitFor(() => session.Scene == "GameScene" && session.Popup?.name == "PopupWaitingUsers(Clone)");
                Assert.Contains("LabelTypeValue: Individual - English", session.Player.Show());
                Assert.Contains("LabelNickname: Player1", session.Player.Show());
            }
        }

        [Fact]
        public void CreatedGameWaitsForPlayersAndStartsWhenTheOwnerAsks()
        {
            using (var table = new Table(seat: false))
            {
                var player = table.Session.Player;
                player.Tap("ButtonCreateGame");
                table.Session.WaitFor(() => player.Find("PopupCreateGame(Clone)/ButtonCreate") != null);
                player.Tap("CheckBoxPlayers3");
                player.Tap("PopupCreateGame(Clone)/ButtonCreate");
                table.Session.WaitFor(() => table.Session.Scene == "GameScene" && table.Session.Popup?.name == "PopupWaitingUsers(Clone)");
                Assert.Contains("LabelPlayersValue: 3", player.Show());
                table.Rival.Send("room.play", Params("lang", "en"));
                table.Until(() => player.Find("PopupWaitingUsers(Clone)/ButtonStart") != null && player.Show().Contains("LabelNickname: Player2"));
                player.Tap("PopupWaitingUsers(Clone)/ButtonStart");
                table.Until(() => table.Rival.Received.Any(r => r.Key == "game.start"));
                table.Rival.Send("game.confirm", Params("confirm", true));
                table.Until(() => table.Rival.State == Choose && table.Session.Popup?.name != "PopupWaitingUsers(Clone)");
            }
        }

        [Fact]
        public void GameSceneSetsTheTableForTheRound()
        {
            using (var table = new Table())
            {
                var screen = table.Session.Player.Show();
                Assert.Contains("LabelTopic: Movies", screen);
                Assert.Contains("LabelLang: Panel in English", screen);
                Assert.Contains("LabelName: Player2", screen);
                // "STAR WARS" on the board: 8 letter tiles hidden, the word gap solid.
                Assert.Equal(8, table.Tiles().Count(tile => tile.Character == "" && !tile.IsSolid()));
            }
        }

        [Fact]
        public void TurnPassesToTheRivalAfterAWrongLetter()
        {
            using (var table = new Table())
            {
                table.Spin();
                table.Pick("B");
                table.Until(() => table.Rival.State == Choose && table.Turn == 1);
                table.Until(() => table.Shows(Say("WOFSpeaker.RivalTurnStart", "Player2")));
            }
        }

        [Fact]
        public void SpinningStopsTheWheelOnTheServersPrize()
        {
            using (var table = new Table())
            {
                table.Spin();
                Assert.Equal(500, table.Rival.Status.GetSFSObject("lastSpin").GetInt("amount"));
                table.Until(() => table.Session.Player.Find("LetterChooser/LetterS") != null);
                Assert.True(table.Session.Player.Show().Contains(Say("WOFSpeaker.ChooseConsonant", Say("WOFSpeaker.Prize.Points", 500))));
            }
        }

        [Fact]
        public void ConsonantRevealsItsTilesAndScores()
        {
            using (var table = new Table())
            {
                table.Spin();
                table.Pick("S");
                table.Until(() => table.Rival.State == Choose && table.Tiles().Count(tile => tile.Character == "S") == 2);
                Assert.Equal(1000, table.Points(0));
                table.Until(() => table.Shows("LabelNumPoints: 1,000"));
            }
        }

        [Fact]
        public void VowelCostsPointsAndIsRevealed()
        {
            using (var table = new Table())
            {
                table.Spin();
                table.Pick("S");
                table.Until(() => table.Rival.State == Choose && table.Session.Player.Find("WOFBoard/ButtonPlay") != null);
                table.Session.Player.Tap("ButtonBuyVowel");
                table.Pick("A");
                table.Until(() => table.Tiles().Count(tile => tile.Character == "A") == 2);
                Assert.Equal(750, table.Points(0));
            }
        }

        [Fact]
        public void VowelWithoutEnoughPointsIsRefused()
        {
            using (var table = new Table())
            {
                table.Rival.Send("wheel.selectVowel", Params("solution", "A"), true);
                table.Session.Player.Wait(1);
                table.Rival.Pump();
                Assert.Equal(0, table.Rival.Status.GetUtfStringArray("usedVowelsPanel").Length);
            }
        }

        [Fact]
        public void RepeatedConsonantEndsTheTurn()
        {
            using (var table = new Table())
            {
                table.Spin();
                table.Pick("S");
                table.Until(() => table.Rival.State == Choose && table.Session.Player.Find("WOFBoard/ButtonPlay") != null);
                table.Spin();
                table.Pick("S");
                table.Until(() => table.Rival.Received.Count > 0 && table.Turn == 1 && table.Rival.State == Choose);
                Assert.Equal(1000, table.Points(0));
            }
        }

        static string Say(string key, params object[] values) => string.Format(Locales.Instance.Get(key), values);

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
        // gives one prize (prizeType 0 keeps the data file's wheel) and the round's phrase is "Star Wars".
        sealed class Table : IDisposable
        {
            public Table(string user = "player1", int prizeType = 1, int amount = 500, string phrase = "Star Wars", bool seat = true)
            {
                Session = new GameSession();
                var data = Session.Server.Data;
                data.Game.Players = 2;
                data.Phrases["en"] = new List<GameServer.Phrase> { new GameServer.Phrase { Topic = "Movies", Hint = "Galaxy", Text = phrase } };
                if (prizeType > 0)
                    data.Wheel = JsonDocument.Parse("[" + string.Join(",", Enumerable.Repeat("{\"amount\":" + amount + ",\"prizeType\":" + prizeType + "}", 24)) + "]").RootElement;
                Session.LogIn(user);
                Rival = new Rival(Session, "player2", "secret2");
                if (!seat)
                    return;
                Session.Player.Tap("ButtonPlayNow");
                Session.WaitFor(() => Session.Player.Find("PopupPlayNow(Clone)/ButtonPlay") != null);
                Session.Player.Tap("PopupPlayNow(Clone)/ButtonPlay");
                Session.WaitFor(() => Session.Scene == "GameScene");
                Rival.Send("room.play", Params("lang", "en"));
                Until(() => Rival.State == Choose && Session.Player.Find("WOFBoard/ButtonPlay") != null);
            }

            public GameSession Session { get; }

            public Rival Rival { get; }

            public int Turn => Rival.Status.GetByteArray("st").Bytes[1];

            public int Points(int seat) => Rival.Status.GetSFSArray("playersStatus").GetSFSObject(seat).GetInt("points");

            public void Until(Func<bool> condition, float seconds = 20) => Session.WaitFor(() => { Rival.Pump(); return condition(); }, seconds);

            public bool Shows(string text) => Session.Player.Show().Contains(text);

            public List<WOFBoardTile> Tiles() => UnityEngine.Object.FindObjectsOfType(typeof(WOFBoardTile)).Cast<WOFBoardTile>().ToList();

            // The play button, then the power bar's knob: the spin goes to the server and the wheel stops on its prize.
            public void Spin()
            {
                Until(() => Enabled("WOFBoard/ButtonPlay"));
                int step = Rival.Step;
                Session.Player.Tap("WOFBoard/ButtonPlay");
                Until(() => Enabled("PowerBar/ButtonAction"));
                Session.Player.Tap("PowerBar/ButtonAction");
                Until(() => Rival.Step > step && Rival.State != Choose);
            }

            public void Pick(string letter)
            {
                Until(() => Enabled("LetterChooser/Letter" + letter));
                Session.Player.Tap("LetterChooser/Letter" + letter);
            }

            bool Enabled(string path)
            {
                var button = Session.Player.Find(path)?.GetComponent<TaldaRio.Button>();
                return button != null && !button.Disabled;
            }

            public void Dispose()
            {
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
                smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => Received.Add(new KeyValuePair<string, ISFSObject>((string)e.Params["cmd"], (ISFSObject)e.Params["params"])));
                smartFox.Connect("127.0.0.1", session.Server.SocketPort);
                session.WaitFor(() => { Pump(); return smartFox.IsConnected; });
                smartFox.Send(new LoginRequest(user, password, session.Server.Data.Zone, null));
                session.WaitFor(() => { Pump(); return smartFox.MySelf != null; });
            }

            public List<KeyValuePair<string, ISFSObject>> Received { get; } = new List<KeyValuePair<string, ISFSObject>>();

            public ISFSObject Status => smartFox.LastJoinedRoom?.GetVariable("wheelOfFortuneStatus")?.GetSFSObjectValue();

            public int State => Status == null ? -1 : Status.GetByteArray("st").Bytes[0] - 1;

            public int Step => smartFox.LastJoinedRoom?.GetVariable("step")?.GetIntValue() ?? 0;

            public void Pump() => smartFox.ProcessEvents();

            public void Send(string command, ISFSObject parameters = null, bool withStep = false)
            {
                parameters = parameters ?? new SFSObject();
                if (withStep)
                    parameters.PutInt("sp", Step);
                smartFox.Send(new ExtensionRequest(command, parameters, smartFox.LastJoinedRoom));
            }

            public void Dispose() => smartFox.Disconnect();
        }
    }
}
