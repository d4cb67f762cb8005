/*
 * End-to-end tests that drive the running game through its login screen and check what it shows
 * and what the server stores. Each test opens a GameSession in a using block, so it is disposed
 * when the test ends. The session offers a Player to find, tap and type into nodes, a Server whose
 * data can be edited or stopped, and WaitFor, which blocks until a condition holds. The small
 * helpers at the top wrap repeated screen steps. Several tests change server data before a login,
 * such as Maintenance, MinGameVersion or a banned account, to choose which popup answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using TaldaRio;
using TaldaRio.Jobs;
using TaldaRio.UI.UITypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The jobs of starting and logging in (survey/jobs.md J1-J10 and the login errors of J3), played through the screen.
    public class LoginTests
    {
        /// <summary>
        /// Waits until the node exists before reading it, because the second Find would give null
        /// while the screen is still being built; the node must carry a tk2dTextMesh.
        /// </summary>
        static string Text(GameSession session, string path)
        {
            session.WaitFor(() => session.Player.Find(path) != null);
            return session.Player.Find(path).GetComponent<tk2dTextMesh>().text;
        }

        /// <summary>
        /// Resolves a key through the Locales singleton, so assertions compare against the
        /// localized text instead of fixed strings.
        /// </summary>
        static string Locale(string key) => Locales.GetInstance().Get(key);

        /// <summary>
        /// Unity appends "(Clone)" to instantiated prefabs, so "PopupError" is matched as
        /// "PopupError(Clone)"; only the current session.Popup is checked.
        /// </summary>
        static void WaitForPopup(GameSession session, string name) => session.WaitFor(() => session.Popup != null && session.Popup.name == name + "(Clone)");

        /// <summary>
        /// Both conditions are needed: the scene object can already be a LobbyScene while the
        /// Traveler is still moving, and labels read during the move may not be the lobby's yet.
        /// </summary>
        static void WaitForLobby(GameSession session) => session.WaitFor(() => Node.CurrentScene is LobbyScene && !Traveler.IsTraveling);

        static void CloseError(GameSession session)
        {
            session.Tap("PopupError(Clone)/ButtonClose");
            // Waiting for the error popup to leave lets the following taps act on the screen
            // beneath it.
            session.WaitFor(() => session.Player.Find("PopupError(Clone)") == null);
        }

        // PopupLogin: what the user types into TextFieldMail, then its ButtonLogin.
        static void EnterLogin(GameSession session, string emailOrPhone)
        {
            // The steps run in order: open PopupLogin, tap its field so the typed text goes there,
            // type, then submit.
            session.Tap("LoginButtons/EmailGroup/ButtonLogin");
            session.Tap("PopupLogin(Clone)/TextFieldMail");
            session.Player.Type(emailOrPhone);
            session.Tap("PopupLogin(Clone)/ButtonLogin");
        }

        [SessionFact]
        public void StartShowsTheLoginButtonsAndBackAsksToLeave()
        {
            using (var session = new GameSession())
            {
                // The Facebook button appearing is taken as the sign that the login screen is
                // ready.
                session.WaitFor(() => session.Player.Find("ButtonFbLogin") != null);
                Assert.Equal("LoginScene", session.Scene);
                foreach (var button in new[] { "ButtonGPlusLogin", "ButtonLogin", "ButtonSignUp" })
                    Assert.NotNull(session.Player.Find(button));
                // No guest login is offered on this screen.
                Assert.Null(session.Player.Find("ButtonGuestLogin"));
                Assert.Equal(ProjectSettings.GetGameVersionLabel(), Text(session, "BuildVersionLabel"));

                // Back on the login screen asks to leave through PopupGeneric, and accepting it
                // should raise Application.QuitRequested.
                session.Player.Back();
                WaitForPopup(session, "PopupGeneric");
                Assert.Equal(Locale("PopupGeneric.Exit"), Text(session, "PopupGeneric(Clone)/LabelText"));
                session.Tap("PopupGeneric(Clone)/ButtonAccept");
                session.WaitFor(() => Application.QuitRequested);
            }
        }

        [SessionFact]
        public void ForcedTravelWithNoOtherTravelFinishes()
        {
            using (var session = new GameSession())
            {
                // Also waits for any start-up travel to end, so the forced travel below is the
                // only one running.
                session.WaitFor(() => session.Player.Find("ButtonFbLogin") != null && !Traveler.IsTraveling);
                bool finished = false;
                Traveler.TravelToScene(Traveler.TravelConfig.Force("LoginScene", () => finished = true));
                // The callback alone is not enough; the Traveler must also have finished before
                // the scene is checked.
                session.WaitFor(() => finished && !Traveler.IsTraveling);
                Assert.Equal("LoginScene", session.Scene);
            }
        }

        [SessionFact]
        public void EmailLoginRefusesABadEntryThenReachesTheLobbyWithTheAccount()
        {
            using (var session = new GameSession())
            {
                // Both the empty entry and "nobody" get the badLogin error; the login popup is
                // closed after each so the next EnterLogin reopens it from the login buttons.
                foreach (var entry in new[] { string.Empty, "nobody" })
                {
                    EnterLogin(session, entry);
                    WaitForPopup(session, "PopupError");
                    Assert.Equal(Locale("SignUpErrors.badLogin"), Text(session, "PopupError(Clone)/LabelText"));
                    CloseError(session);
                    session.Tap("PopupLogin(Clone)/ButtonClose");
                }

                session.LogIn("player1");
                Assert.Equal("LobbyScene", session.Scene);
                Assert.Equal("Player1", Text(session, "LabelPlayerName"));
                // The coin count is shown with a thousands separator: 5000 reads "5,000".
                Assert.Equal("5,000", Text(session, "LabelNumCoins"));
                Assert.Equal("20", Text(session, "LabelNumCredits"));
                Assert.Equal("2", Text(session, "levelStarLabel"));
                // A successful email login saves the entry under savedEmailOrPhone.
                Assert.Equal("player1@example.com", PlayerPrefs.GetString("savedEmailOrPhone"));
            }
        }

        [SessionFact]
        public void PhoneNumberLogsInWithTheDevicesCountryCode()
        {
            using (var session = new GameSession())
            {
                // A bare number without a country code.
                EnterLogin(session, "600123456");
                WaitForLobby(session);
                // The saved entry gains the device's country prefix: "600123456" becomes
                // "US-600123456".
                Assert.Equal("US-600123456", PlayerPrefs.GetString("savedEmailOrPhone"));
                Assert.Contains(session.Server.Data.Users, account => account.AccountKitCode == "accountkit-code:US-600123456");
            }
        }

        [SessionFact]
        public void LobbyCountsPlayersAndGamesFromThePong()
        {
            using (var session = new GameSession())
            {
                session.LogIn("player2");
                // Waits until no popup or a popup other than PopupLoading is current, so the lobby
                // is ready for the ping.
                session.WaitFor(() => session.Popup == null || session.Popup.name != "PopupLoading(Clone)");
                GameController.Instance.Client.SendLobbyPing(); // what its InvokeRepeating does every minute
                // With only this session connected, the pong reports one player and no games.
                session.WaitFor(() => Text(session, "LabelNumPlayers") == "1");
                Assert.Equal("0", Text(session, "LabelNumGames"));
                // The client's time offset must stay under 60000 either way.
                Assert.True(Math.Abs(GameClient.Instance.TimeOffset) < 60000);
            }
        }

        [SessionFact]
        public void SignUpChecksMailAndNameThenCreatesTheAccount()
        {
            using (var session = new GameSession())
            {
                session.Tap("LoginButtons/EmailGroup/ButtonSignUp");
                // An empty mail and "not-a-mail" are each refused with the mail error while
                // PopupSignUp stays open.
                foreach (var mail in new[] { string.Empty, "not-a-mail" })
                {
                    session.Tap("PopupSignUp(Clone)/TextFieldMail");
                    session.Player.Type(mail);
                    session.Tap("PopupSignUp(Clone)/ButtonCreate");
                    WaitForPopup(session, "PopupError");
                    Assert.Equal(Locale("SignUpErrors.mail"), Text(session, "PopupError(Clone)/LabelText"));
                    CloseError(session);
                }

                session.Tap("PopupSignUp(Clone)/TextFieldMail");
                // Ten backspaces erase "not-a-mail", which is 10 characters, before the new mail
                // and a newline are typed.
                session.Player.Type(new string('\b', 10) + "x@example.com\n"); // done: the name comes from the mail, "x"
                session.Tap("PopupSignUp(Clone)/ButtonCreate");
                WaitForPopup(session, "PopupError");
                // The name "x", taken from the mail, is refused with the name error.
                Assert.Equal(Locale("SignUpErrors.name"), Text(session, "PopupError(Clone)/LabelText"));
                CloseError(session);

                session.Tap("PopupSignUp(Clone)/TextFieldMail");
                session.Player.Type(new string('\b', 13) + "newbie@example.com\n");
                // The chosen check box is what makes the stored gender "MALE".
                session.Tap("PopupSignUp(Clone)/CheckBoxMale");
                session.Tap("PopupSignUp(Clone)/ButtonCreate");
                WaitForLobby(session);
                Assert.Equal("newbie", Text(session, "LabelPlayerName"));
                Assert.False(GameClient.Instance.showTutorial); // the game does not feature the tutorial
                // The nickname is the mail's part before "@".
                var account = session.Server.Data.Users.Find(a => a.Nickname == "newbie");
                Assert.Equal("MALE", account.Gender);
            }
        }

        [SessionFact]
        public void SocketErrorLeavesTheServerCommandsRunning()
        {
            using (var session = new GameSession())
            {
                session.WaitFor(() => session.Player.Find("ButtonFbLogin") != null);
                // as the SmartFox client raises it: no command name in its parameters
                typeof(GameClient).GetMethod("OnSocketError", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameClient.Instance,
                    new object[] { new BaseEvent(SFSEvent.SOCKET_ERROR, new Hashtable { { "errorMessage", "Connection reset" } }) });
                // A login after the injected socket error shows that the client still sends and
                // handles server commands.
                session.LogIn("player1");
            }
        }

        /// <summary>
        /// Each run appends its Order to the shared Runs list, and GetUpdateOrder reports that same
        /// Order, so the list shows the order the frame loop used.
        /// </summary>
        sealed class OrderedHandler : IUpdateHandler
        {
            public int Order;
            public List<int> Runs;
            public void HandleUpdate() => Runs.Add(Order);
            public void HandleLateUpdate() { }
            public int GetUpdateOrder() => Order;
            public bool CanUpdate() => true;
        }

        [SessionFact]
        public void FrameLoopKeepsASortRequestAndRunsANamedDelayedActionOnce()
        {
            using (var session = new GameSession())
            {
                session.WaitFor(() => session.Player.Find("ButtonFbLogin") != null);
                var runs = new List<int>();
                // Handler 1 is registered first, with the extra arguments false and true.
                GameController.RegisterUpdateCallback(new OrderedHandler { Order = 1, Runs = runs }, false, true);
                GameController.RegisterUpdateCallback(new OrderedHandler { Order = 2, Runs = runs });
                session.Player.Frame();
                // After one frame, handler 2 ran before handler 1 even though handler 1 was
                // registered first.
                Assert.Equal(new[] { 2, 1 }, runs);

                int named = 0;
                // Two actions are queued under the same name "named" with the same delay.
                TaskRunner.QueueOnMainThread(() => named++, 0.1f, "named");
                TaskRunner.QueueOnMainThread(() => named++, 0.1f, "named");
                session.Player.Wait(0.5f);
                // After 0.5 s, well past the 0.1 s delay, the counter is 1, so the second queue
                // under that name did not add a second run.
                Assert.Equal(1, named);
            }
        }

        [SessionFact]
        public void FacebookLoginReachesTheLobbyAndTheSessionLogsInAgainOnTheNextStart()
        {
            using (var session = new GameSession())
            {
                session.Tap("ButtonFbLogin");
                WaitForLobby(session);
                Assert.Equal("Player1", Text(session, "LabelPlayerName"));

                // After a restart, the game passes through LoginScene and reaches the lobby as the
                // same player without any tap.
                session.Restart();
                session.WaitFor(() => session.Scene == "LoginScene");
                WaitForLobby(session);
                Assert.Equal("Player1", Text(session, "LabelPlayerName"));
            }
        }

        // The server down: the credentials fail again after the token's refresh, and the login reports it.
        [SessionFact]
        public void FacebookLoginReportsCredentialsThatKeepFailing()
        {
            using (var session = new GameSession())
            {
                bool failed = false;
                // The |= keeps failed true once any log message carries the text.
                Application.LogCallback onLog = (condition, stackTrace, type) => failed |= condition.Contains("Credentials failed for Facebook");
                Application.logMessageReceived += onLog;
                session.WaitFor(() => session.Player.Find("ButtonFbLogin") != null);
                // Stopping the server before the tap makes every credential attempt fail.
                session.Server.Stop();
                session.Tap("ButtonFbLogin");
                session.WaitFor(() => failed);
                // The handler is removed so it does not listen into later tests.
                Application.logMessageReceived -= onLog;
            }
        }

        [SessionFact]
        public void EmailSessionLogsInAgainOnTheNextStart()
        {
            using (var session = new GameSession())
            {
                session.LogIn("player2");
                session.Restart();
                session.WaitFor(() => session.Scene == "LoginScene");
                WaitForLobby(session);
                Assert.Equal("Player2", Text(session, "LabelPlayerName"));
            }
        }

        [SessionFact]
        public void GooglePlusLoginReachesTheLobby()
        {
            using (var session = new GameSession())
            {
                session.Tap("ButtonGPlusLogin");
                WaitForLobby(session);
                Assert.Equal("Player1", Text(session, "LabelPlayerName"));
            }
        }

        [SessionFact]
        public void MaintenanceOpensPopupMaintenanceAndRetryLogsIn()
        {
            using (var session = new GameSession())
            {
                // Set before the login so the server answers with maintenance.
                session.Server.Data.Maintenance = true;
                EnterLogin(session, "player1@example.com");
                WaitForPopup(session, "PopupMaintenance");
                // Player.Show returns a text dump of the screen, with each label listed as "name:
                // text".
                Assert.Contains("LabelText: The game is under maintenance.", session.Player.Show());
                session.Server.Data.Maintenance = false;
                // Retry after clearing the flag logs in with the same entry.
                session.Tap("PopupMaintenance(Clone)/ButtonRetry");
                WaitForLobby(session);
            }
        }

        [SessionFact]
        public void OldVersionOpensPopupUpdateVersion()
        {
            using (var session = new GameSession())
            {
                // One version above the game's own, so the game counts as old.
                session.Server.Data.MinGameVersion = ProjectSettings.GetGameVersion() + 1;
                EnterLogin(session, "player1@example.com");
                WaitForPopup(session, "PopupUpdateVersion");
                Assert.Contains("LabelText: A new version of the game is out.", session.Player.Show());
                Assert.Equal("LoginScene", session.Scene);
            }
        }

        [SessionFact]
        public void BannedAccountStaysOnTheLoginScreenWithTheError()
        {
            using (var session = new GameSession())
            {
                EnterLogin(session, "banned@example.com");
                WaitForPopup(session, "PopupError");
                Assert.Equal(Locale("LoginScene.Banned"), Text(session, "PopupError(Clone)/LabelText"));
                Assert.Equal("LoginScene", session.Scene);
                // The screen dump must hold no loading popup once the ban error is shown.
                Assert.DoesNotContain("PopupLoading", session.Player.Show());
            }
        }

        [SessionFact]
        public void AccountPlayingOnAnotherDeviceIsRefusedWithTheError()
        {
            using (var session = new GameSession())
            {
                // A second SmartFox client plays the other device; once connected it logs in as
                // player1 in the server's zone, and a room join marks it in the lobby.
                var otherDevice = new SmartFox();
                bool inLobby = false;
                otherDevice.AddEventListener(SFSEvent.CONNECTION, e => otherDevice.Send(new LoginRequest("player1", "secret1", session.Server.Data.Zone, null)));
                otherDevice.AddEventListener(SFSEvent.ROOM_JOIN, e => inLobby = true);
                otherDevice.Connect("127.0.0.1", session.Server.SocketPort);
                // SmartFox delivers its queued events to the listeners when ProcessEvents is
                // called, so the condition pumps it on each check.
                session.WaitFor(() =>
                {
                    otherDevice.ProcessEvents();
                    return inLobby;
                });

                // The same account logging in from the game is refused while the other client is
                // still in.
                EnterLogin(session, "player1@example.com");
                WaitForPopup(session, "PopupError");
                Assert.Equal(Locale("LoginScene.AlreadyLoggedIn"), Text(session, "PopupError(Clone)/LabelText"));
                // The other client is disconnected at the end of the test.
                otherDevice.Disconnect();
            }
        }
    }
}
