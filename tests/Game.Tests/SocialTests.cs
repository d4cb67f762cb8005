/*
 * Each test drives a whole game session as one user. A GameSession logs in, taps objects by name
 * and polls conditions over the screen's text dump (Player.Show) or game singletons. Other users
 * act through an OtherPlayer socket connection, through HTTP calls, or through Server.Operate
 * commands. Most tests start from LobbyOf, which logs in and clears the tutorial. Tests whose
 * setup must be in place before login create the GameSession themselves and edit Server.Data
 * first. Some then call Restart before logging in, so the edits are in place from the game's
 * start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The social and lobby-feature jobs (J36-J52), as a user runs them against the GameServer stand-in.
    public class SocialTests
    {
        // Another player, on a plain SmartFox connection of its own: logs in and sends extension requests.
        sealed class OtherPlayer : IDisposable
        {
            /// <summary>
            /// Both directions of this player's traffic use this socket. Dispose closes it, and the
            /// first test depends on that close to see the player leave.
            /// </summary>
            readonly TcpClient client;
            /// <summary>
            /// AutoFlush makes every WriteLine go out at once. Messages are newline-delimited JSON,
            /// so without it a request could stay buffered while the session waits on its effect
            /// until a WaitFor times out.
            /// </summary>
            readonly StreamWriter writer;

            /// <summary>
            /// Connects to the server's socket port on loopback and sends the login message at
            /// once. No reply is read here: the login answer stays in the stream, and Receive later
            /// skips it because it is not the wanted command.
            /// </summary>
            public OtherPlayer(GameSession session, string user, string password)
            {
                client = new TcpClient("127.0.0.1", session.Server.SocketPort);
                writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                var login = new SFSObject();
                // The "c" key carries the message kind: "login" here and "ext" in Send. Receive
                // filters incoming messages on the same key.
                login.PutUtfString("c", "login");
                login.PutUtfString("zone", session.Server.Data.Zone);
                login.PutUtfString("user", user);
                login.PutUtfString("pass", password);
                login.PutSFSObject("params", new SFSObject());
                writer.WriteLine(login.ToJson());
            }

            public void Send(string command, SFSObject parameters)
            {
                // Extension requests are wrapped the way the server expects: kind "ext", the
                // command name under "cmd", and the caller's parameters under "params".
                var message = new SFSObject();
                message.PutUtfString("c", "ext");
                message.PutUtfString("cmd", command);
                message.PutSFSObject("params", parameters);
                message.PutInt("room", -1);
                writer.WriteLine(message.ToJson());
            }

            // A 2 player game of its own, with that player invited.
            public void Challenge(string invitee)
            {
                // Invitees are given by display name, as the tests pass them ("Player1", "Admin"),
                // and the array here always holds exactly one name.
                var invite = new SFSObject();
                invite.PutUtfStringArray("invitees", new[] { invitee });
                invite.PutUtfString("lang", "es");
                Send("room.invite", invite);
            }

            // The parameters of the first extension command of that name the server sends this player (null if none comes in 20 s).
            public ISFSObject Receive(string command)
            {
                // The 20 s limit applies to each blocking read, not to the whole call. A stream
                // that keeps sending other messages can therefore keep this loop going for longer
                // than 20 s in total.
                client.ReceiveTimeout = 20000;
                var reader = new StreamReader(client.GetStream());
                try
                {
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        // Every line is one JSON message. Any message whose kind or command
                        // differs, such as the login reply, is skipped, and the params of the
                        // first match are returned.
                        var message = SFSWire.ReadObject(line);
                        if (message.GetUtfString("c") == "ext" && message.GetUtfString("cmd") == command)
                            return message.GetSFSObject("params");
                    }
                }
                catch (IOException)
                {
                }
                // Reached when the server closes the stream (ReadLine returns null) or when a read
                // times out, which surfaces as the IOException caught above.
                return null;
            }

            /// <summary>
            /// Closing the socket ends this player's connection as the server sees it. The
            /// friends-menu test waits for the session to notice that.
            /// </summary>
            public void Dispose() => client.Close();
        }

        // A request of the friends API as a user's app sends it (PUT and DELETE as POST with the override header).
        static void FriendsApi(GameSession session, string path, string token)
        {
            // One HttpClient per call, disposed afterwards. Wait blocks the test until the
            // response arrives, but its status is never checked, so a rejected request only shows
            // up later as a WaitFor that times out. The token travels in the query string.
            using (var http = new HttpClient())
                http.PostAsync("http://127.0.0.1:" + session.Server.HttpPort + "/api/user/" + path + "?talsavikToken=" + token, new StringContent("")).Wait();
        }

        /// <summary>
        /// The screen as text. Tests search it for "LabelName: value" pairs, so any assertion on it
        /// depends on label object names as well as their text.
        /// </summary>
        static string Text(GameSession session) => session.Player.Show();

        /// <summary>
        /// Instantiated prefabs carry the "(Clone)" suffix, so a popup made from "PopupStore" is
        /// named "PopupStore(Clone)". With no popup open the result is false rather than an
        /// exception.
        /// </summary>
        static bool PopupIs(GameSession session, string name) => session.Popup != null && session.Popup.name == name + "(Clone)";

        /// <summary>
        /// Login plus a finished tutorial gives a lobby with no tutorial popup in the way. Tests
        /// that need server data changed before login cannot use this helper.
        /// </summary>
        static GameSession LobbyOf(string user)
        {
            var session = new GameSession();
            session.LogIn(user);
            session.FinishTutorial();
            return session;
        }

        // Opens the friends menu and waits for the end of its opening animation (its rows grow into place).
        static void OpenFriendsMenu(GameSession session)
        {
            // Tapping only opens the menu. Rows tapped or read before the scale reaches exactly 1
            // may still be moving, so the wait requires the animation's final value.
            session.Tap("ButtonFriends");
            session.WaitFor(() => session.Player.Find("WidgetFriendList/Menu").transform.localScale.x == 1f);
        }

        // Taps the options menu's entry of that title.
        static void TapOption(GameSession session, string title)
        {
            // This button opens the options popup. Its option widgets can appear after the popup
            // itself, which is why the wait below checks for both.
            session.Tap("MenuMetroButton(Clone)");
            session.WaitFor(() => PopupIs(session, "PopupMenuOptions") && UnityEngine.Object.FindObjectsOfType(typeof(MenuOptionWidget)).Length > 0);
            // Single throws if no option, or more than one, carries that title. A missing or
            // duplicated menu entry therefore fails here, not at the tap.
            var option = UnityEngine.Object.FindObjectsOfType(typeof(MenuOptionWidget)).Cast<MenuOptionWidget>()
                .Single(o => o.GetComponentInChildren<tk2dTextMesh>().text == title);
            // Tap finds objects by name, and every option is a clone of the same widget. Renaming
            // the chosen one gives Tap a unique target.
            option.name = "TappedOption";
            session.Tap("TappedOption");
        }

        [SessionFact]
        public void FriendsMenuListsFriendsAndToastsTheOneWhoComesOnline()
        {
            using (var session = LobbyOf("player1"))
            {
                OpenFriendsMenu(session);
                // Player2 must already be listed while offline. The later toast label then proves
                // the change came from the connection below and not from the initial list.
                session.WaitFor(() => Text(session).Contains("LabelName: Player2"));

                // Logging player2 in while the menu is open is what produces the LabelFriendName
                // toast. The using block closes the socket right after that wait.
                using (new OtherPlayer(session, "player2", "secret2"))
                    session.WaitFor(() => Text(session).Contains("LabelFriendName: Player2"));
                // After the socket closes, key 1002 must leave GameClient's FriendsConnected. The
                // test waits for that rather than asserting it at once.
                session.WaitFor(() => !GameClient.Instance.FriendsConnected.ContainsKey(1002));
            }
        }

        [SessionFact]
        public void FriendRowsChallengeReachesTheFriendAsAnInvitation()
        {
            // The other player connects before the menu opens, so it is online when the challenge
            // is sent. Receive then blocks for up to 20 s per read.
            using (var session = LobbyOf("player1"))
            using (var other = new OtherPlayer(session, "player2", "secret2"))
            {
                OpenFriendsMenu(session);
                session.Tap("Friend0/ButtonChallenge");
                // The ?. turns a missing invitation (Receive returned null) into an Equal failure
                // against null instead of a NullReferenceException.
                Assert.Equal("Player1", other.Receive("room.invite")?.GetUtfString("inviter"));
            }
        }

        [SessionFact]
        public void FriendRequestAcceptedFromTheMenuMakesAFriend()
        {
            using (var session = LobbyOf("player1"))
            {
                // A friend request is created on the server through the API, using the admin's
                // token. The lobby must pick it up by itself, shown as a notification count of 1,
                // before the menu opens.
                FriendsApi(session, "friends/requests/1001", "token-admin");
                session.WaitFor(() => Text(session).Contains("LabelNotifications: 1"));
                OpenFriendsMenu(session);
                session.Tap("Request0/ButtonAccept");
                // The accepted request's row disappears before the new friend is checked, so the
                // wait for the friend's name and level follows the accept.
                session.WaitFor(() => session.Player.Find("Request0") == null);
                // the open menu shows the new friend with the level of the lobby's friends list
                session.WaitFor(() => Text(session).Contains("LabelName: Admin") && Text(session).Contains("LabelLevel: 10"));
            }
        }

        [SessionFact]
        public void UnblockedFriendIsBackInTheFriendsMenu()
        {
            using (var session = LobbyOf("player1"))
            {
                OpenFriendsMenu(session);
                // Blocking moves the friend into the blocked section. Both conditions are
                // required, so a row shown in both lists at once does not pass.
                session.Tap("Friend0/ButtonBlock");
                session.WaitFor(() => session.Player.Find("Blocked0") != null && session.Player.Find("Friend0") == null);
                session.Tap("Blocked0/ButtonUnblock");
                // The ?. lets the wait poll while Friend0 is not yet rebuilt, instead of throwing
                // on a missing LabelName.
                session.WaitFor(() => session.Player.Find("Blocked0") == null && session.Player.Find("Friend0/LabelName")?.GetComponent<tk2dTextMesh>().text == "Player2");
            }
        }

        [SessionFact]
        public void ChallengeFromAFriendOpensADialogAndDeclineTellsTheInviter()
        {
            using (var session = LobbyOf("player1"))
            using (var other = new OtherPlayer(session, "player2", "secret2"))
            {
                // Player2 invites Player1 through the server's room.invite command, the same
                // request the friend row's challenge button produced in the test above.
                other.Challenge("Player1");
                session.WaitFor(() => PopupIs(session, "PopupGeneric"));
                Assert.Contains("Player2 challenges you to a 2 player game", Text(session));

                // Declining is followed by an error popup on the invited side saying the challenge
                // is gone. That popup is what this test checks.
                session.Tap("PopupGeneric(Clone)/ButtonCancel");
                session.WaitFor(() => PopupIs(session, "PopupError"));
                Assert.Contains("The challenge is no longer available.", Text(session));
            }
        }

        [SessionFact]
        public void AcceptedChallengeTakesThePlayerToTheInvitersGame()
        {
            using (var session = LobbyOf("player1"))
            using (var other = new OtherPlayer(session, "player2", "secret2"))
            {
                other.Challenge("Player1");
                session.Tap("PopupGeneric(Clone)/ButtonAccept");
                // Joining the inviter's game can take longer than the default wait, hence the
                // explicit 30 s limit for the scene change.
                session.WaitFor(() => session.Scene == "GameScene", 30);
            }
        }

        [SessionFact]
        public void ProfileOptionShowsThePlayersProfile()
        {
            using (var session = LobbyOf("player1"))
            {
                TapOption(session, "Profile");
                session.WaitFor(() => PopupIs(session, "PopupUserProfile"));
                Assert.Contains("LabelName: Player1", Text(session));
                Assert.Contains("LabelLevel: 2", Text(session));
            }
        }

        [SessionFact]
        public void ChatSendsTypedTextAndShowsTheLobbysMessages()
        {
            using (var session = LobbyOf("player1"))
            using (var other = new OtherPlayer(session, "player2", "secret2"))
            {
                // The first ButtonChat tap opens the chat. Typing with a trailing newline submits
                // the text, and the lobby then shows it prefixed with the sender's name.
                session.Tap("ButtonChat");
                session.Tap("TextFieldChat");
                session.Player.Type("hello all\n");
                session.WaitFor(() => Text(session).Contains("Player1: hello all"));

                // ButtonChat is tapped again before the other player's message arrives. That
                // message must then show up as a badge count of 1.
                session.Tap("ButtonChat");
                var message = new SFSObject();
                message.PutUtfString("m", "hi there");
                message.PutUtfString("l", "en");
                other.Send("lobby.message", message);
                session.WaitFor(() => Text(session).Contains("LabelBadge: 1"));
            }
        }

        [SessionFact]
        public void ChatOfAnUnconfirmedAccountAsksToConfirmTheMailInstead()
        {
            using (var session = new GameSession())
            {
                // The account is marked unconfirmed before login, which is why this test builds
                // its own session instead of using LobbyOf.
                session.Server.Data.Users.Single(a => a.Username == "player1").Validated = false;
                session.LogIn("player1");
                session.FinishTutorial();
                session.Tap("ButtonChat");
                session.Tap("TextFieldChat");
                session.Player.Type("hello all\n");
                session.WaitFor(() => PopupIs(session, "PopupSystem"));
                Assert.Contains("Please confirm your email first.", Text(session));
                // Besides the popup, the typed text must not appear as a sent line, so the send is
                // refused, not just warned about.
                Assert.DoesNotContain("Player1: hello all", Text(session));
            }
        }

        // The admin, alone at a table once the waiting time is over (the test's data: 1 s), solves the panel with the cheat menu.
        static void SolveAlone(GameSession session)
        {
            // Up to 30 s for the table: the game scene must be up, no popup open, and the play
            // button enabled. The == false comparison treats a missing button (null) as not ready
            // yet.
            session.WaitFor(() => session.Scene == "GameScene" && session.Popup == null
                && session.Player.Find("WOFBoard/ButtonPlay")?.GetComponent<TaldaRio.Button>().Disabled == false, 30);
            // Seven taps on Tile51 must come before the cheats button, as in the last test of this
            // class, where the same taps unlock the cheat menu.
            for (int i = 0; i < 7; i++)
                session.Tap("Board/Tile51");
            session.Tap("WOFBoard/ButtonCheats");
            session.Tap("WOFCheatManager(Clone)/ButtonSolve");
            // ButtonBuy confirms the system popup that the solve opens, so the game can go on to
            // its end screen.
            session.Tap("PopupSystem(Clone)/ButtonBuy");
        }

        [SessionFact]
        public void TournamentRoundJoinedAndWonIsToldInTheLobby()
        {
            using (var session = LobbyOf("admin"))
            {
                // The shortened waiting time lets the admin's table start alone after 1 s, which
                // SolveAlone waits for.
                session.Server.Data.Game.WaitingSeconds = 1;
                session.Tap("ButtonTournament");
                session.WaitFor(() => PopupIs(session, "PopupTournamentInfo") && Text(session).Contains("LabelState: Join for free"));
                // The server's tournament data has two rounds, and the popup starts at round 1.
                // After winning, the lobby announces round 2 next.
                Assert.Contains("LabelRound: Round 1 of 2", Text(session));
                session.Tap("PopupTournamentInfo(Clone)/ButtonJoin");
                session.WaitFor(() => Text(session).Contains("LabelState: Joined"));
                session.Tap("PopupTournamentInfo(Clone)/ButtonPlay");
                SolveAlone(session);

                session.Tap("PopupWOFEndgame(Clone)/ButtonExit");
                session.WaitFor(() => session.Scene == "LobbyScene" && Text(session).Contains("LabelText: You won the round!"));
                Assert.Contains("LabelNextRound: Next round: 2", Text(session));
            }
        }

        [SessionFact]
        public void TournamentButtonSaysWhenNoTournamentRuns()
        {
            using (var session = new GameSession())
            {
                // With no tournament in the data at login, the button must answer with a generic
                // popup instead of the tournament info.
                session.Server.Data.Tournament = null;
                session.LogIn("player1");
                session.FinishTutorial();
                session.Tap("ButtonTournament");
                session.WaitFor(() => PopupIs(session, "PopupGeneric"));
                Assert.Contains("There is no tournament now.", Text(session));
            }
        }

        [SessionFact]
        public void RankingOptionShowsTheTimeToTheNextRankingAndThePlayersInOrder()
        {
            using (var session = LobbyOf("player1"))
            {
                TapOption(session, "Ranking");
                session.WaitFor(() => PopupIs(session, "PopupRanking"));
                var left = session.Player.Find("LabelNextRanking").GetComponent<tk2dTextMesh>().text;
                // The label must parse as a TimeSpan greater than zero and no more than seven
                // days. The raw text is passed as the failure message.
                Assert.True(TimeSpan.TryParse(left, out var time) && time > TimeSpan.Zero && time <= TimeSpan.FromDays(7), left);
                Assert.Contains("LabelNextReward: 1,000 coins", session.Player.Show());

                // Ranking rows fill in after the popup opens. Waiting for the second row makes
                // both positions readable below.
                session.WaitFor(() => session.Player.Find("Position2/LabelName") != null);
                Assert.Equal("Player1", session.Player.Find("Position1/LabelName").GetComponent<tk2dTextMesh>().text);
                Assert.Equal("300 XP", session.Player.Find("Position1/LabelWeekExp").GetComponent<tk2dTextMesh>().text);
                Assert.Equal("Player2", session.Player.Find("Position2/LabelName").GetComponent<tk2dTextMesh>().text);
                // The avatar image must have a mesh with four vertices, i.e. it was built and not
                // left empty.
                Assert.Equal(4, session.Player.Find("AvatarImage").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
            }
        }

        [SessionFact]
        public void OptionsMenuSwitchesSoundAndLogsOut()
        {
            using (var session = LobbyOf("player1"))
            {
                TapOption(session, "Sound on/off");
                // One option turns off both music and sound effects. Either one still on keeps the
                // wait going.
                session.WaitFor(() => !AudioManager.Instance.IsMusicEnabled() && !AudioManager.Instance.IsSfxEnabled());

                TapOption(session, "Log out");
                session.WaitFor(() => session.Scene == "LoginScene" && session.Player.Find("LoginButtons") != null);
                // Restarting after logout and still being on the login scene 3 s later checks that
                // the game does not log in again by itself at the next start.
                session.Restart();
                session.WaitFor(() => session.Scene == "LoginScene");
                session.Player.Wait(3);
                Assert.Equal("LoginScene", session.Scene);
            }
        }

        [SessionFact]
        public void OptionsMenuOpensTheTournament()
        {
            using (var session = LobbyOf("player1"))
            {
                // 30 * 60 = 1800 minutes, i.e. 30 hours or 1 day 6 hours. A moment passes before
                // the label is read, so it shows 1.05:59:xx, which is why the assertion only
                // checks the prefix "1.05:".
                session.Server.Data.Tournament.RoundMinutes[0] = 30 * 60; // the first round ends in a day and 6 hours
                TapOption(session, "Tournament");
                session.WaitFor(() => PopupIs(session, "PopupTournamentInfo") && Text(session).Contains("LabelState: Join for free"));
                Assert.Contains("LabelTime: Ends in 1.05:", Text(session));
            }
        }

        [SessionFact]
        public void AdminMenuOpensFromTheOptionsAndItsCloseGivesTheLobbyBack()
        {
            using (var session = LobbyOf("admin"))
            {
                session.Tap("MenuMetroButton(Clone)");
                session.Tap("PopupMenuOptions(Clone)/ButtonAdminMenu");
                // The admin menu blocks the game's input while open. The wait requires both the
                // close button and the block, so the tap below happens in that state.
                session.WaitFor(() => session.Player.Find("OldAdminMenu(Clone)/ButtonClose") != null && WidgetContainer.InputBlocked);
                // the menu takes its own touches while the game's are blocked
                session.Player.Tap("OldAdminMenu(Clone)/ButtonClose");
                // After closing, the menu must be gone and the game's input unblocked again, or
                // the lobby would stay untouchable.
                session.WaitFor(() => session.Player.Find("OldAdminMenu(Clone)") == null && !WidgetContainer.InputBlocked);
            }
        }

        [SessionFact]
        public void PushMessageIsToastedAndKeptInTheInbox()
        {
            using (var session = LobbyOf("player1"))
            {
                session.Tap("ButtonInbox");
                // The inbox starts empty. Back closes it so the later toast is not hidden under
                // it.
                session.WaitFor(() => Text(session).Contains("You have no messages."));
                session.Player.Back();
                session.WaitFor(() => session.Popup == null);

                // the device registered for pushes at login (createEndPoint); then a push arrives from the native side
                var push = PriroVio.VelteVioController.Instance.PushController;
                // Before this turns true, the push could arrive ahead of the controller's
                // registration, so the test waits for it.
                session.WaitFor(() => push.IsServiceActive);
                session.Player.Push("{\"id\":\"7\",\"title\":\"News\",\"message\":\"Double coins today\"}");
                session.WaitFor(() => Text(session).Contains("Double coins today"));

                // the inbox is kept on the device (saved a few seconds after a change) for the next start
                var inbox = Path.Combine(Application.persistentDataPath, "inbox.json");
                // The inbox file is written shortly after the change, not at once, so the test
                // polls for the file and its content before restarting.
                session.WaitFor(() => File.Exists(inbox) && File.ReadAllText(inbox).Contains("Double coins today"));
                session.Restart();
                session.WaitFor(() => session.Scene == "LobbyScene");
                session.Tap("ButtonInbox");
                // After the restart, the kept message is counted as 1 of 1.
                session.WaitFor(() => Text(session).Contains("LabelMessages: 1 / 1"));
            }
        }

        [SessionFact]
        public void ShareButtonHandsTheGamesLinkToTheDevicesChooser()
        {
            using (var session = LobbyOf("player1"))
            {
                session.Tap("ShareButton");
                // Exactly one activity must be started. On Android a chooser wraps the real intent
                // in its EXTRA_INTENT extra, which is unwrapped on the next line.
                session.WaitFor(() => AndroidJavaObject.StartedActivities.Count == 1);
                var shared = (AndroidJavaObject)AndroidJavaObject.StartedActivities[0].Extras["android.intent.extra.INTENT"];
                Assert.Equal("android.intent.action.SEND", shared.Action);
                // The shared text is the server's redirect page for this game, built from the HTTP
                // port and the project's game name.
                Assert.Equal("http://127.0.0.1:" + session.Server.HttpPort + "/home/game/" + ProjectSettings.GetGameName() + "/redirect",
                    shared.Extras["android.intent.extra.TEXT"]);
            }
        }

        [SessionFact]
        public void NewPlayerIsWelcomedWithTheInitialCoins()
        {
            using (var session = new GameSession())
            {
                // Marking player2 as new before login triggers the welcome popup with the initial
                // coins, and tapping play clears the client's new-player flag.
                session.Server.Data.Users.Single(a => a.Username == "player2").New = true;
                session.LogIn("player2");
                session.WaitFor(() => PopupIs(session, "PopupWelcome"));
                Assert.Contains("3,000", Text(session));
                session.Tap("PopupWelcome(Clone)/ButtonPlayNow");
                session.WaitFor(() => !PopupIs(session, "PopupWelcome"));
                Assert.False(GameClient.Instance.IsNewPlayer);
            }
        }

        [SessionFact]
        public void LobbyTutorialWalksTheTopBarAndGoesOnNextVisit()
        {
            using (var session = new GameSession())
            {
                session.LogIn("player1");
                session.WaitFor(() => PopupIs(session, "PopupLobbyTutorial"));
                Assert.Contains("This is you", Text(session));
                session.FinishTutorial();
                // Finishing the lobby tutorial leaves the user's tutorial step at 1.
                Assert.Equal(1, TaldaRio.Settings.TutorialUserSettings.Step);
            }
        }

        [SessionFact]
        public void LobbyCampaignIsShownOnceAndItsAcceptIsReported()
        {
            using (var session = new GameSession())
            {
                // 51 hours = 2 days 3 hours, written in as the campaign's end time in ms. A few
                // seconds pass before display, so the label reads 2.02:59:xx, checked only as
                // "2.02:5".
                long endsInTwoDaysAndThreeHours = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (long)TimeSpan.FromHours(51).TotalMilliseconds;
                session.Server.Data.Campaigns = JsonDocument.Parse("{\"c\":[{\"id\":5,\"di\":0,\"title\":\"Big sale\",\"text\":\"Coins for less\",\"df\":"
                    + endsInTwoDaysAndThreeHours + "}],\"a\":[{\"id\":50,\"c\":[5],\"ts\":1,\"z\":0}],\"pk\":[]}").RootElement;
                session.LogIn("player1");
                session.WaitFor(() => PopupIs(session, "PopupCampaignSingle"));
                Assert.Contains("Big sale", Text(session));
                Assert.Contains("LabelTimeLeft: 2.02:5", Text(session));
                session.Tap("PopupCampaignSingle(Clone)/ButtonAccept");
                session.WaitFor(() => !PopupIs(session, "PopupCampaignSingle"));

                // the server keeps the accept: the next session's lobby shows the tutorial, not the campaign
                session.Restart();
                // Either popup ends the wait. Only if the tutorial came first does the assert show
                // the accepted campaign was not offered again.
                session.WaitFor(() => PopupIs(session, "PopupLobbyTutorial") || PopupIs(session, "PopupCampaignSingle"), 30);
                Assert.False(PopupIs(session, "PopupCampaignSingle"));
            }
        }

        [SessionFact]
        public void InvitingFacebookFriendsFirstLinksTheFacebookAccountThenSendsTheInvitations()
        {
            using (var session = LobbyOf("player1"))
            {
                session.Tap("ButtonCreateGame");
                session.WaitFor(() => PopupIs(session, "PopupSystem"));
                Assert.Contains("Log in with Facebook to play with your friends.", Text(session));
                session.Tap("PopupSystem(Clone)/ButtonFacebook");
                // The popup's button links the user's account. The wait requires both the changed
                // login type and the create-game popup that follows.
                session.WaitFor(() => GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook
                    && PopupIs(session, "PopupCreateGame"));
                // The server must now store a token for player1, so the link was made on the
                // server and not only in the client.
                Assert.NotNull(session.Server.Data.Users.Single(a => a.Username == "player1").FacebookToken);

                session.Tap("ButtonInviteFriendsFacebook");
                session.WaitFor(() => PopupIs(session, "PopupInviteFriends") && session.Player.Find("Friend2") != null);
                session.Tap("Friend0/CheckBox");
                session.Tap("PopupInviteFriends(Clone)/ButtonInvite");
                session.WaitFor(() => PopupIs(session, "PopupError"));
                Assert.Contains("You invited 2 friends!", Text(session));
            }
        }

        [SessionFact]
        public void AchievementEarnedInAGameIsToastedAndCounted()
        {
            using (var session = LobbyOf("admin"))
            {
                session.Server.Data.Game.WaitingSeconds = 1;
                session.Tap("ButtonPlayNow");
                session.Tap("PopupPlayNow(Clone)/ButtonPlay");
                SolveAlone(session);
                session.WaitFor(() => Text(session).Contains("LabelAchievementName: First win"));
                Assert.Contains("LabelPoints: 10", Text(session));
                session.WaitFor(() => GameClient.Instance.Player.UserVariables.AchievementsWon == 2);
                Assert.Equal(2, GameClient.Instance.Player.UserVariables.AchievementsTotal);
            }
        }

        // Campaigns v2 and the store's promotional codes switched on: the login decision point's campaign opens the coins store,
        // where the server refuses an unknown code and the data file's code gets its own (the credits store); there a declined
        // purchase gets the failed purchase's campaign (the coins store).
        [SessionFact]
        public void V2CampaignAtLoginAndPromotionalCodesInTheStore()
        {
            using (var session = new GameSession())
            {
                // The stored value is a read-only JsonElement, so it is parsed into a JsonNode,
                // edited, and serialized back into the same key.
                var globals = JsonNode.Parse(session.Server.Data.GlobalProperties["global_properties"].GetRawText());
                globals["game"]["conf"]["uses_campaigns_v2"] = true;
                globals["game"]["conf"]["enable_promotional_code"] = true;
                session.Server.Data.GlobalProperties["global_properties"] = JsonSerializer.SerializeToElement(globals);
                // The failed-purchase decision point gets a command campaign that opens the coins
                // store. It is used by the declined purchase at the end.
                session.Server.Data.CampaignsV2["AFTER_BUY_ERROR"] = new List<JsonElement> { JsonDocument.Parse("{\"id\":3,\"decisions\":[{\"id\":3,"
                    + "\"action\":{\"id\":3,\"type\":\"COMMAND\",\"actionCommand\":{\"name\":\"open.store\"},\"content\":{\"type\":\"coins\"}}}]}").RootElement };
                // The edits are made on a session that has already started, and Restart comes
                // after them and before LogIn.
                session.Restart();
                session.LogIn("player1");
                session.FinishTutorial();
                session.WaitFor(() => PopupIs(session, "PopupStore") && Text(session).Contains("LabelTitle: Coins"));

                bool refused = false;
                // |= keeps refused true once any log line matched. The handler is removed right
                // after the wait so it does not keep listening.
                Application.LogCallback onLog = (condition, stackTrace, type) =>
                    refused |= condition.Contains("(DISCOUNT_CODE) Failed to request campaign");
                Application.logMessageReceived += onLog;
                session.Tap("TextFieldCode");
                session.Player.Type("NOPE");
                session.Tap("ButtonApplyCode");
                session.WaitFor(() => refused);
                Application.logMessageReceived -= onLog;
                Assert.Contains("LabelTitle: Coins", Text(session));

                session.Tap("TextFieldCode");
                // Four backspaces erase the four letters of "NOPE" still in the field, leaving
                // just "CREDITS".
                session.Player.Type("\b\b\b\bCREDITS");
                session.Tap("ButtonApplyCode");
                session.WaitFor(() => PopupIs(session, "PopupStore") && Text(session).Contains("LabelTitle: Credits"));

                // Tapping a band starts a purchase that is declined. The failed-purchase campaign
                // set up above then opens the coins store.
                session.Tap("Band0/StoreBandWidget(Clone)");
                session.WaitFor(() => Text(session).Contains("LabelTitle: Coins"));
            }
        }

        // An HTML campaign at login freezes the lobby until its page is decided through the page's message, or left with back.
        [SessionFact]
        public void HtmlCampaignAtLoginIsDecidedInItsPageOrLeftWithBack()
        {
            using (var session = new GameSession())
            {
                var globals = JsonNode.Parse(session.Server.Data.GlobalProperties["global_properties"].GetRawText());
                globals["game"]["conf"]["uses_campaigns_v2"] = true;
                session.Server.Data.GlobalProperties["global_properties"] = JsonSerializer.SerializeToElement(globals);
                // The login decision point gets an HTML campaign whose page is served by the test
                // server's HTTP port.
                session.Server.Data.CampaignsV2["LOGIN"] = new List<JsonElement> { JsonDocument.Parse("{\"id\":5,\"decisions\":[{\"id\":5,"
                    + "\"action\":{\"id\":5,\"type\":\"HTML\",\"content\":{\"url\":\"http://127.0.0.1:" + session.Server.HttpPort + "/offer.html\"}}}]}").RootElement };
                session.Restart();
                session.LogIn("player1");
                // FollowLink is retried until it returns true, i.e. until the page is there to
                // take the decision link with an accept for campaign 5.
                session.WaitFor(() => session.Player.FollowLink("uniwebview://decision?id=5&type=ACCEPT"));
                session.WaitFor(() => session.Player.Find("PopupCampaignWebview(Clone)") == null);
                session.FinishTutorial();
                // Opening Play Now proves the lobby accepts taps again after the campaign page
                // closes.
                session.Tap("ButtonPlayNow");
                session.WaitFor(() => PopupIs(session, "PopupPlayNow"));

                session.Restart();
                // After a restart the login campaign opens again. This time it is left with back
                // after 1 s instead of being decided.
                session.WaitFor(() => PopupIs(session, "PopupCampaignWebview"));
                session.Player.Wait(1);
                session.Player.Back();
                session.WaitFor(() => session.Player.Find("PopupCampaignWebview(Clone)") == null);
                session.FinishTutorial();
                session.Tap("ButtonPlayNow");
                session.WaitFor(() => PopupIs(session, "PopupPlayNow"));
            }
        }

        [SessionFact]
        public void OperatorMessagesOpenASystemPopup()
        {
            using (var session = LobbyOf("player1"))
            {
                // Operate sends operator commands to the server. Each command must open a system
                // popup carrying its text.
                session.Server.Operate("adminMessage The server restarts soon");
                session.WaitFor(() => PopupIs(session, "PopupSystem") && Text(session).Contains("LabelText: The server restarts soon"));
                // The first popup is closed before the second command, so the second wait sees the
                // new text.
                session.Tap("PopupSystem(Clone)/ButtonBuy");
                session.Server.Operate("lobby.window Double coins tonight");
                session.WaitFor(() => PopupIs(session, "PopupSystem") && Text(session).Contains("LabelText: Double coins tonight"));
            }
        }

        [SessionFact]
        public void ChangeOfServerLogsThePlayerInAgain()
        {
            using (var session = LobbyOf("player1"))
            {
                // The connection id from before the change must differ afterwards, so the wait
                // below proves a fresh login and not the old connection.
                int before = GameClient.Instance.GetPlayerSmartFoxId();
                session.Server.Operate("lobby.changeServer");
                session.WaitFor(() => GameClient.Instance.IsLoggedIn && GameClient.Instance.GetPlayerSmartFoxId() != before && session.Popup == null);
                Assert.Equal("LobbyScene", session.Scene);
            }
        }

        [SessionFact]
        public void RatePopupIsShownOncePerGameVersion()
        {
            using (var session = new GameSession())
            {
                // GameClient.Instance does not exist until the login scene is up. The flag must be
                // set before login to get the rate popup.
                session.WaitFor(() => session.Scene == "LoginScene" && GameClient.Instance != null);
                GameClient.Instance.ShowRatePopup = true;
                session.LogIn("player1");
                session.WaitFor(() => PopupIs(session, "PopupRate"));
                session.Tap("PopupRate(Clone)/ButtonRate");
                session.WaitFor(() => !PopupIs(session, "PopupRate"));
                // After rating, the game version is saved under popupRateShowed, and that saved
                // value is how one showing per version is tracked.
                Assert.Equal(GameClient.Instance.GameVersion, PlayerPrefs.GetInt("popupRateShowed"));
            }
        }

        [SessionFact]
        public void WebviewHidesUnderAnotherPopupAndReportsItsClose()
        {
            using (var session = LobbyOf("player1"))
            {
                var url = "http://127.0.0.1:" + session.Server.HttpPort + "/static/page.html";
                bool closed = false;
                // The webview popup is opened directly through the scene, and its close callback
                // sets the flag that the last wait checks.
                Node.CurrentScene.OpenPopup<PopupWebview>(p => p.Init(url, onClosed: _ => closed = true));
                session.WaitFor(() => PopupIs(session, "PopupWebview"));
                var webview = session.Popup.GetComponent<PopupWebview>();
                Assert.Equal(url, webview.CurrentUrl);

                Node.CurrentScene.ShowErrorMessage("covering", PopupError.FeedbackType.Neutral);
                // An error popup on top must hide the webview widget. Reloading the URL and a
                // pause/resume cycle below must not bring it back while the error stays open.
                session.WaitFor(() => PopupIs(session, "PopupError") && !webview.widgetWebview.Visible);
                webview.CurrentUrl = url; // loads again under the error
                session.Player.Wait(1);
                Assert.False(webview.widgetWebview.Visible);
                webview.OnApplicationPause(true);
                webview.OnApplicationPause(false);
                session.Player.Wait(1);
                Assert.False(webview.widgetWebview.Visible);
                session.Tap("PopupError(Clone)/ButtonClose");
                // Closing the error gives the webview the top again, and only then is the widget
                // visible again.
                session.WaitFor(() => PopupIs(session, "PopupWebview") && webview.widgetWebview.Visible);

                session.Tap("PopupWebview(Clone)/ButtonClose");
                session.WaitFor(() => closed);
            }
        }

        // Admin and player2 in a game of player2's: the admin's screenshot, then the cheat menu unlocked on the board.
        [SessionFact]
        public void InGameScreenshotIsOfferedForSharingAndAdminUnlocksTheCheatMenu()
        {
            using (var session = LobbyOf("admin"))
            using (var other = new OtherPlayer(session, "player2", "secret2"))
            {
                other.Challenge("Admin");
                session.Tap("PopupGeneric(Clone)/ButtonAccept");
                // Up to 40 s for the joined game to start with its duel popup, then a wait for
                // that popup to go before tapping anything on the board.
                session.WaitFor(() => session.Scene == "GameScene" && Node.CurrentScene.IsPopupOpen<PopupGameDuel>(), 40);
                session.WaitFor(() => !Node.CurrentScene.IsPopupOpen<PopupGameDuel>());

                session.Tap("ButtonScreenshot");
                session.WaitFor(() => PopupIs(session, "PopupShareScreenshot"));
                session.Tap("PopupShareScreenshot(Clone)/ButtonClose");
                session.WaitFor(() => !PopupIs(session, "PopupShareScreenshot"));

                // Tile51 is tapped here without the "Board/" prefix used by SolveAlone, and after
                // the seven taps the cheats button opens the cheat manager.
                for (int i = 0; i < 7; i++)
                    session.Tap("Tile51");
                session.Tap("ButtonCheats");
                session.WaitFor(() => PopupIs(session, "WOFCheatManager"));
                session.Tap("WOFCheatManager(Clone)/ButtonSolution");
                // The solution label appears with text after "LabelSolution: ", so the cheat menu
                // can read the panel in a game with two players.
                session.WaitFor(() => Text(session).Contains("LabelSolution: "));
            }
        }
    }
}
