// GameSession: the game run as a user runs it, in-process, against the GameServer stand-in. Public members:
//   new GameSession()         starts a GameServer (copy of its data.json, free loopback ports), a fresh persistentDataPath,
//                             points ProjectSettings' GameHost and CDNUrl at the server and loads EntryScene with the Player
//   Player                    stubs/UnityPlayer's Player (Tap, Type, Back, Find, Show, Frame, Wait)
//   Server                    the in-process GameServer.Server (Server.Data: users, maintenance, min game version...)
//   WaitFor(condition, s=20)  runs frames until the condition holds; fails the test with the screen (Player.Show) if not
//   Scene                     the active scene's name
//   Popup                     the popup on top (its GameObject, named "<Type>(Clone)"), or null
//   Tap(path)                 waits until the object (name or A/B path) is active and the scene takes input, then taps it
//                             and, for a button, until it has answered (use it rather than Player.Tap, which taps at once)
//   LogIn(user)               from the login screen: PopupLogin, types the account's e-mail, waits for LobbyScene
//   FinishTutorial()          waits for the lobby tutorial and taps through it (it takes the lobby's taps while it is open)
//   Restart()                 the app quits and starts again on the same device (data folder) and server
//   Dispose()                 the app quits, the server stops
// Each test runs in a load context of its own ([SessionFact]), so a session starts on the game's first statics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TaldaRio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Player = UnityPlayer.Player;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameSession : IDisposable
    {
        /// <summary>
        /// A new folder per session holds the data copy and the device folder. Dispose deletes it.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public GameSession()
        {
            Directory.CreateDirectory(Path.Combine(folder, "device"));
            var dataFile = Path.Combine(folder, "data.json");
            // The server writes to a copy, so the shipped data.json stays as it was for every
            // session.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), dataFile);
            Server = new GameServer.Server(dataFile);
            // Port 0 for both leaves the ports free to choose. The game is pointed at
            // Server.HttpPort and the rival at Server.SocketPort.
            Server.Start(0, 0);
            Player = new Player(Path.Combine(folder, "device"));
            // Takes the game's first statics, for Restart.
            Statics.Reset();
            Start();
        }

        public Player Player { get; }

        public GameServer.Server Server { get; }

        public string Scene => SceneManager.GetActiveScene().name;

        /// <summary>
        /// The last popup FindObjectsOfType returns is taken as the one on top.
        /// </summary>
        public GameObject Popup => UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().LastOrDefault(Player.IsPopup);

        public void WaitFor(Func<bool> condition, float seconds = 20)
        {
            // The message shows the same states Tap waits on, to tell which one held things up.
            if (!Player.WaitFor(condition, seconds))
                throw new XunitException("Not reached in " + seconds + " s; the screen shows:\n" + Player.Show() + "travelling: " + Traveler.IsTraveling
                    + ", input blocked: " + WidgetContainer.InputBlocked + ", popups closing: " + UnityEngine.Object.FindObjectsOfType(typeof(Popup)).Cast<Popup>().Count(popup => popup.IsClosing));
        }

        // Waits until the object is on screen and the scene takes input (not travelling, no popup closing), taps it and waits
        // for the button to answer.
        public void Tap(string path)
        {
            WaitFor(() => Player.Find(path) != null && !Traveler.IsTraveling && !WidgetContainer.InputBlocked
                && !UnityEngine.Object.FindObjectsOfType(typeof(Popup)).Cast<Popup>().Any(popup => popup.IsClosing));
            // The button is looked up before the tap, since the tap may deactivate the object and
            // Find would no longer reach it.
            var button = Player.Find(path).GetComponent<TaldaRio.Button>();
            Player.Tap(path);
            // A button may answer once its pressed animation ends.
            WaitFor(() => button == null || !button.TouchPending || !button.gameObject.activeInHierarchy);
        }

        // The login screen's e-mail button, PopupLogin with the account's e-mail (Account Kit signs it in), then the lobby.
        public void LogIn(string user)
        {
            var email = Server.Data.Users.Single(a => a.Username == user).Email;
            Tap("LoginButtons/EmailGroup/ButtonLogin");
            Tap("PopupLogin(Clone)/TextFieldMail");
            // One backspace per character already in the field clears it before the e-mail is
            // typed.
            Player.Type(new string('\b', Player.Find("PopupLogin(Clone)/TextFieldMail").GetComponent<TextField>().GetText().Length) + email);
            Tap("PopupLogin(Clone)/ButtonLogin");
            WaitFor(() => Node.CurrentScene is LobbyScene && !Traveler.IsTraveling);
        }

        // The lobby tutorial, which opens on a lobby visit, for this visit: every tap shows the next highlight, the last one closes it.
        public void FinishTutorial()
        {
            WaitFor(() => Popup?.name == "PopupLobbyTutorial(Clone)");
            WaitFor(() =>
            {
                // Each pass taps at once (Player.Tap) and waits 0.3 s. The loop ends as soon as
                // the tutorial is no longer on top.
                if (Popup?.name != "PopupLobbyTutorial(Clone)")
                    return true;
                Player.Tap("MessageLabel");
                Player.Wait(0.3f);
                return false;
            });
        }

        public void Restart()
        {
            // The running app's state goes back first; the server and the device folder stay.
            PlayerLoop.Reset();
            Statics.Reset();
            Start();
        }

        void Start()
        {
            // Set on every start: putting the statics back can return the settings to their first
            // values.
            var settings = ProjectSettings.GetInstance().GameSettings;
            settings.GameHost = "http://127.0.0.1:" + Server.HttpPort;
            settings.CDNUrl = settings.GameHost + "/static";
            Player.Start();
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Server.Stop();
            try
            {
                // Files still open keep the folder in the temp directory; that doesn't fail the
                // test.
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        // The static state of the game and of the SDK stand-ins, as it was before the app first started: persistent singletons
        // go with their objects, but counters, caches, static events and SDK sessions (Facebook token...) outlive them.
        // The engine's own state is PlayerLoop.Reset's.
        static class Statics
        {
            class Saved
            {
                public FieldInfo Field;
                public object Value;
                public object[] Items;
            }

            static readonly List<Saved> saved = Take();

            static List<Saved> Take()
            {
                var stubs = typeof(tk2dTextMesh).Assembly;
                // The game's types, plus stub types outside UnityEngine except
                // UnityEngine.Purchasing. The engine's own state is left to PlayerLoop.Reset.
                var types = typeof(GameController).Assembly.GetTypes().Concat(stubs.GetTypes()
                    .Where(t => t.Namespace == null || !t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("UnityEngine.Purchasing")));
                // Generic singletons (Singleton<TaskRunner, ...>) keep their instance, and its queued actions, in the closed base type.
                types = types.Concat(types.SelectMany(t => Bases(t)).Where(t => t.IsConstructedGenericType && !t.ContainsGenericParameters)).Distinct().ToList();
                var all = new List<Saved>();
                foreach (var type in types.Where(t => !t.ContainsGenericParameters && !t.Name.StartsWith("<")))
                    foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsLiteral)
                        {
                            var value = field.GetValue(null);
                            // The contents are copied as well as the reference. A collection in a
                            // readonly field, or one changed in place, can then be refilled with
                            // what it first held.
                            all.Add(new Saved { Field = field, Value = value, Items = !IsCollection(value) ? null : value is IDictionary dictionary
                                ? dictionary.Keys.Cast<object>().Select(key => (object)new DictionaryEntry(key, dictionary[key])).ToArray()
                                : ((IEnumerable)value).Cast<object>().ToArray() });
                        }
                return all;
            }

            static IEnumerable<Type> Bases(Type type)
            {
                for (var t = type.BaseType; t != null; t = t.BaseType)
                    yield return t;
            }

            /// <summary>
            /// Arrays, dictionaries, and enumerables other than string that have Clear() and a
            /// one-argument Add or Enqueue qualify. Any other enumerable gets back only its
            /// reference.
            /// </summary>
            static bool IsCollection(object value) => value is Array || value is IDictionary || value is IEnumerable && !(value is string) && Method(value, "Clear", 0) != null && Adder(value) != null;

            /// <summary>
            /// Takes the first public method with that name and parameter count.
            /// </summary>
            static MethodInfo Method(object value, string name, int parameters) =>
                value.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);

            static MethodInfo Adder(object value) => Method(value, "Add", 1) ?? Method(value, "Enqueue", 1);

            public static void Reset()
            {
                foreach (var entry in saved)
                {
                    // Static readonly fields can't be set by reflection once their type is
                    // initialised, so they keep their object and only its contents are restored
                    // below.
                    if (!entry.Field.IsInitOnly)
                        entry.Field.SetValue(null, entry.Value);
                    if (entry.Items == null)
                        continue;
                    if (entry.Value is Array array)
                        entry.Items.CopyTo(array, 0);
                    else if (entry.Value is IDictionary dictionary)
                    {
                        // The saved object is emptied and refilled, since the game may have
                        // changed it in place.
                        dictionary.Clear();
                        foreach (DictionaryEntry item in entry.Items)
                            dictionary.Add(item.Key, item.Value);
                    }
                    else
                    {
                        Method(entry.Value, "Clear", 0).Invoke(entry.Value, null);
                        foreach (var item in entry.Items)
                            Adder(entry.Value).Invoke(entry.Value, new[] { item });
                    }
                }
            }
        }
    }
}
