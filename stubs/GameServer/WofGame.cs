// Stand-in for the game's servers: one Wheel of Fortune game in a room, driven by the wheel.* requests and told to the
// players through the room variables step, wheelOfFortunePersistent, mysteryPrize, roundResults and wheelOfFortuneStatus
// (always in that order in one update) and the extension response "w" at the end of each round.
// Each round hides a mystery prize (a benefit of the data file's mysteryPrizes) under a letter tile; the player whose letter
// turns that tile wins it as a "wof.mysteryprize" gift, pushed at once (store.gifts). The server keeps its own turn clock:
// a player who lets timeTurn (plus NextTurnSeconds) go by without a move is made absent, and an absent player's turns are
// passed by the server (autoMove) after NextTurnSeconds, until the player says it is back (game.manualAbsent false).
// A refused move is answered with "message" 5, a letter said again with "message" 4; an admin may rig the next spin
// (wheel.admin nextPrize).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace GameServer
{
    public partial class Server
    {
        private void RegisterWheelHandlers()
        {
            handlers["wheel.spin"] = (user, p, room) => Play(user, p, room, game => game.Spin(p));
            handlers["wheel.selectConsonant"] = (user, p, room) => Play(user, p, room, game => game.SelectConsonant(p));
            handlers["wheel.selectVowel"] = (user, p, room) => Play(user, p, room, game => game.SelectVowel(user, p));
            handlers["wheel.selectRandom"] = (user, p, room) => Play(user, p, room, game => game.SelectRandom(p));
            handlers["wheel.selectWild"] = (user, p, room) => Play(user, p, room, game => game.SelectWild(p));
            handlers["wheel.tryResolve"] = (user, p, room) => Play(user, p, room, game => game.TryResolve(p));
            handlers["wheel.resolve"] = (user, p, room) => Play(user, p, room, game => game.Resolve(p));
            handlers["wheel.nextTurn"] = (user, p, room) => Play(user, p, room, game => game.NextTurn(p, false));
            handlers["wheel.superWild"] = (user, p, room) => Play(user, p, room, game => game.SuperWild(p));
            handlers["timeTurnEnd"] = (user, p, room) => Play(user, p, room, game => game.NextTurn(p, true));
            // Double or nothing: the coins a player won in a game are at stake on a coin toss, again and again while the
            // player wins: a win doubles them, a loss takes them back.
            handlers["doubleOrNothing.status"] = (user, p, room) => OfferDoubleOrNothing(user, room);
            handlers["doubleOrNothing.execute"] = (user, p, room) =>
            {
                var account = user.Account;
                if (account.Stake <= 0 || !p.GetBool("play"))
                {
                    account.Stake = 0;
                    return;
                }
                bool won = random.Next(2) == 0;
                account.Coins += won ? account.Stake : -Math.Min(account.Coins, account.Stake);
                account.Stake = won ? account.Stake * 2 : 0;
                var answer = new SFSObject();
                answer.PutBool("result", won);
                answer.PutLong("winl", account.Stake);
                answer.PutLong("nextWinl", account.Stake * 2);
                SendExtension(user, "doubleOrNothing.execute", answer, room);
                SendOwnVariables(user);
            };
            handlers["game.manualAbsent"] = (user, p, room) => room?.Game?.SetAbsent(user, p.GetBool("manualAbsent"));
            handlers["wheel.admin"] = (user, p, room) =>
            {
                if (user.Account.Admin && room?.Game != null && p.GetUtfString("message") == "nextPrize")
                    room.Game.RigNextPrize(p.GetInt("position"));
                else if (user.Account.Admin && room?.Game != null && p.GetUtfString("message") == "solution")
                {
                    var answer = new SFSObject();
                    answer.PutUtfString("message", "solution");
                    answer.PutUtfStringArray("solution", room.Game.Solution());
                    SendExtension(user, "wheel.admin", answer, room);
                }
            };
        }

        // nextWinl: the coins a won toss would leave the player with (0: nothing at stake).
        private void OfferDoubleOrNothing(User user, Room room)
        {
            var offer = new SFSObject();
            offer.PutLong("nextWinl", user.Account.Stake * 2);
            SendExtension(user, "doubleOrNothing.status", offer, room);
        }

        // Runs a player's move when it is that player's turn and the request carries the current step.
        private void Play(User user, ISFSObject p, Room room, Func<WofGame, bool> move)
        {
            var game = room?.Game;
            if (game == null || game.Ended || game.CurrentPlayer != user || (p.ContainsKey("sp") && p.GetInt("sp") != game.Step))
            {
                Console.WriteLine("GameServer: move out of turn or step ignored");
                return;
            }
            if (!move(game))
                game.Tell(user, WofGame.MessageNotNow);
        }

        internal class WofGame : IDisposable
        {
            private enum State { New, Choose, ChooseConsonant, ChooseRandom, ChooseWild, EndTurn, Finish, Resolve, None }
            private enum Action { NewPlayer, RemovePlayer, StartGame, RestartGame, Spin, SelectVowel, SelectConsonant, SelectRandomYes, SelectRandomNo,
                SelectWildYes, SelectWildNo, Resolve, NextTurn, TryResolve, None }
            private enum Prize { Points = 1, Bankrupt, LoseTurn, Wild, Mul2, Div2, Random }
            private static readonly int[] RowWidths = { 12, 14, 14, 12 };
            private const string RequestId = "__[[REQUEST_ID]]__";
            // Ids of the "message" response (locale WOFGame.Error<id>).
            public const int MessageLetterUsed = 4, MessageNotNow = 5;
            // Fast games ("turnos") give each turn one spin; then the player buys a vowel, solves or passes.
            private const int FastSpinsPerTurn = 1;

            private readonly Server server;
            private readonly Room room;
            private readonly GameRules rules;
            private readonly Alphabet alphabet;
            private readonly List<ISFSObject> wheel;
            private readonly Player[] players;
            private readonly SFSArray roundResults = new SFSArray();
            private readonly List<string> usedConsonants = new List<string>(), usedVowels = new List<string>();
            private List<Cell> cells;
            private Phrase phrase;
            private State state = State.New, previous = State.None;
            private Action last = Action.None;
            private int turn, round;
            private ISFSObject lastSpin, prize, lastCharResult, lastParameters;
            private string[] lastSolution = new string[0];
            private string lastChar = "", lastValidChar = "";
            private Timer timer, turnTimer;
            private Cell mysteryCell;
            private ISFSObject mystery;
            private bool mysteryChanged;
            private int riggedPosition = -1;

            public WofGame(Server server, Room room)
            {
                this.server = server;
                this.room = room;
                rules = server.Data.Game;
                alphabet = server.Data.Alphabets[room.Settings.Lang];
                wheel = GameData.ToObjects(server.Data.Wheel);
                for (int i = 0; i < wheel.Count; i++)
                    wheel[i].PutInt("position", i);
                players = room.Settings.Seats.Select(user => new Player { User = user }).ToArray();
                foreach (var player in players)
                    player.User.Account.Coins -= Math.Min(player.User.Account.Coins, room.Settings.Bet);
            }

            public int Step { get; private set; }
            public bool Ended { get; private set; }
            public User CurrentPlayer => state == State.Finish ? null : players[turn].User;

            public void StartRound()
            {
                var phrases = server.Data.Phrases[room.Settings.Lang];
                phrase = phrases[server.random.Next(phrases.Count)];
                cells = Layout(phrase.Text);
                usedConsonants.Clear();
                usedVowels.Clear();
                foreach (var player in players)
                    player.Points = player.PointsBeforeBankrupt = player.ConsecutiveSpins = 0;
                lastSpin = prize = lastCharResult = lastParameters = null;
                lastSolution = new string[0];
                lastChar = lastValidChar = "";
                turn = round % players.Length;
                while (players[turn].Left && players.Any(player => !player.Left))
                    turn = (turn + 1) % players.Length;
                Set(State.Choose, round == 0 ? Action.StartGame : Action.RestartGame);
                round++;
                var persistent = new SFSObject();
                persistent.PutUtfString("lang", room.Settings.Lang);
                persistent.PutUtfStringArray("consonants", alphabet.Consonants);
                persistent.PutUtfStringArray("vowels", alphabet.Vowels);
                persistent.PutInt("vowelPrice", rules.VowelPrice);
                persistent.PutInt("panelPrice", rules.PanelPrice);
                persistent.PutInt("panelPenalty", rules.PanelPenalty);
                persistent.PutInt("maxSpinsPerTurn", room.Settings.Fast ? FastSpinsPerTurn : 0);
                persistent.PutInt("superStrengthCoins", rules.SuperStrengthCoins);
                persistent.PutBool("endTurnOnFailRepeatedChar", true);
                persistent.PutBool("resolveOnLastSpin", room.Settings.Fast);
                persistent.PutSFSArray("wheel", GameData.ToArray(wheel));
                var prizes = GameData.ToObjects(server.Data.MysteryPrizes);
                var letters = cells.Where(cell => !cell.Revealed).ToList();
                mysteryCell = prizes.Count > 0 ? letters[server.random.Next(letters.Count)] : null;
                mystery = new SFSObject();
                mystery.PutInt("positionX", mysteryCell?.Column ?? -1);
                mystery.PutInt("positionY", mysteryCell?.Row ?? -1);
                if (mysteryCell != null)
                    mystery.PutSFSObject("benefit", prizes[server.random.Next(prizes.Count)]);
                mysteryChanged = true;
                Publish(persistent);
            }

            public bool Spin(ISFSObject p)
            {
                var player = players[turn];
                if (state != State.Choose || (room.Settings.Fast && player.ConsecutiveSpins >= FastSpinsPerTurn))
                    return false;
                lastSpin = prize = wheel[riggedPosition >= 0 ? riggedPosition : server.random.Next(wheel.Count)];
                riggedPosition = -1;
                if ((Prize)prize.GetInt("prizeType") == Prize.Random)
                {
                    var chance = wheel.Where(slice => (Prize)slice.GetInt("prizeType") == Prize.Points || (Prize)slice.GetInt("prizeType") == Prize.Bankrupt).ToList();
                    lastSpin = Copy(prize);
                    lastSpin.PutSFSObject("randomPrize", chance[server.random.Next(chance.Count)]);
                    prize = lastSpin;
                }
                player.ConsecutiveSpins++;
                Remember(p, "spin");
                Apply(prize, Action.Spin);
                Publish();
                return true;
            }

            public bool SelectRandom(ISFSObject p)
            {
                if (state != State.ChooseRandom)
                    return false;
                Remember(p, "selectRandom");
                if (p.GetBool("choice"))
                {
                    prize = lastSpin.GetSFSObject("randomPrize");
                    bool bankrupt = (Prize)prize.GetInt("prizeType") == Prize.Bankrupt;
                    players[turn].Points = bankrupt ? 0 : players[turn].Points + prize.GetInt("amount");
                    Set(bankrupt ? State.EndTurn : State.Choose, Action.SelectRandomYes);
                }
                else
                    Set(State.Choose, Action.SelectRandomNo);
                Publish();
                return true;
            }

            public bool SelectWild(ISFSObject p)
            {
                if (state != State.ChooseWild)
                    return false;
                var player = players[turn];
                Remember(p, "selectWild");
                if (p.GetBool("choice"))
                {
                    player.Wilds--;
                    if (player.PointsBeforeBankrupt > 0)
                        player.Points = player.PointsBeforeBankrupt;
                    player.PointsBeforeBankrupt = 0;
                    Set(State.Choose, Action.SelectWildYes);
                }
                else
                    Set(State.EndTurn, Action.SelectWildNo);
                Publish();
                return true;
            }

            public bool SelectConsonant(ISFSObject p)
            {
                var letter = p.GetUtfString("solution").ToUpperInvariant();
                if (state != State.ChooseConsonant || !alphabet.Consonants.Contains(letter))
                    return false;
                Remember(p, "selectConsonant");
                if (usedConsonants.Contains(letter))
                    Tell(players[turn].User, MessageLetterUsed);
                int found = usedConsonants.Contains(letter) ? 0 : Reveal(letter);
                if (!usedConsonants.Contains(letter))
                    usedConsonants.Add(letter);
                var player = players[turn];
                if (found > 0)
                {
                    switch ((Prize)prize.GetInt("prizeType"))
                    {
                        case Prize.Mul2: player.Points *= 2; break;
                        case Prize.Div2: player.Points /= 2; break;
                        default: player.Points += prize.GetInt("amount") * found; break;
                    }
                }
                Letter(letter, found, prize);
                Set(found > 0 ? State.Choose : State.EndTurn, Action.SelectConsonant);
                FinishIfSolved();
                Publish();
                return true;
            }

            public bool SelectVowel(User user, ISFSObject p)
            {
                var letter = p.GetUtfString("solution").ToUpperInvariant();
                var player = players[turn];
                bool withItem = p.ContainsKey("withRealCurrency") && p.GetBool("withRealCurrency");
                if (state != State.Choose || !alphabet.Vowels.Contains(letter) || (!withItem && player.Points < rules.VowelPrice))
                    return false;
                if (withItem && !server.UseItem(user, "wof.vowel"))
                    return false;
                if (!withItem)
                    player.Points -= rules.VowelPrice;
                Remember(p, "selectVowel");
                if (usedVowels.Contains(letter))
                    Tell(user, MessageLetterUsed);
                int found = usedVowels.Contains(letter) ? 0 : Reveal(letter);
                if (!usedVowels.Contains(letter))
                    usedVowels.Add(letter);
                var noPrize = new SFSObject();
                noPrize.PutInt("amount", 0);
                noPrize.PutInt("prizeType", (int)Prize.Points);
                noPrize.PutInt("position", 0);
                Letter(letter, found, noPrize);
                Set(found > 0 ? State.Choose : State.EndTurn, Action.SelectVowel);
                FinishIfSolved();
                Publish();
                return true;
            }

            public bool SuperWild(ISFSObject p)
            {
                players[turn].SuperWild = true;
                Remember(p, "superWild");
                Publish();
                return true;
            }

            public bool TryResolve(ISFSObject p)
            {
                if (state != State.Choose)
                    return false;
                Remember(p, "tryResolve");
                Set(State.Resolve, Action.TryResolve);
                Publish();
                return true;
            }

            public bool Resolve(ISFSObject p)
            {
                if (state != State.Resolve)
                    return false;
                Remember(p, "resolve");
                var attempt = p.GetUtfStringArray("solution");
                var player = players[turn];
                if (Plain(string.Concat(attempt)).Replace(" ", "") == string.Concat(cells.Select(cell => cell.Plain)).Replace(" ", ""))
                {
                    player.Points += rules.PanelPrice;
                    foreach (var cell in cells)
                        cell.Revealed = true;
                    Set(State.Finish, Action.Resolve);
                    EndRound();
                }
                else
                {
                    lastSolution = attempt;
                    player.Points = Math.Max(0, player.Points - rules.PanelPenalty);
                    Set(State.EndTurn, Action.Resolve);
                }
                Publish();
                return true;
            }

            public bool NextTurn(ISFSObject p, bool timeout)
            {
                if (state == State.Finish || (!timeout && state != State.EndTurn && state != State.Choose))
                    return false;
                Remember(p, timeout ? "timeTurnEnd" : "nextTurn");
                PassTurn();
                Publish();
                return true;
            }

            public void OnPlayerLeft(User user)
            {
                var player = players.FirstOrDefault(candidate => candidate.User == user);
                if (player == null || Ended)
                    return;
                player.Left = true;
                if (players.All(candidate => candidate.Left))
                {
                    Ended = true;
                    return;
                }
                if (players[turn] == player && state != State.Finish)
                {
                    PassTurn();
                    Publish();
                }
            }

            public string[] Solution() => cells.Select(cell => cell.Plain).ToArray();

            // Admin cheat: the next spin stops on this slice.
            public void RigNextPrize(int position) => riggedPosition = Math.Clamp(position, 0, wheel.Count - 1);

            public void Tell(User user, int id)
            {
                var message = new SFSObject();
                message.PutInt("id", id);
                server.SendExtension(user, "message", message, room);
            }

            public void SetAbsent(User user, bool absent)
            {
                var player = players.FirstOrDefault(candidate => candidate.User == user);
                if (player == null || Ended)
                    return;
                player.Absent = absent;
                var answer = new SFSObject();
                answer.PutBool("manualAbsent", absent);
                server.SendExtension(user, "game.manualAbsent", answer, room);
                if (state != State.Finish)
                    StartTurnClock();
            }

            public void Dispose()
            {
                timer?.Dispose();
                turnTimer?.Dispose();
            }

            // Passes the turn of a player who is absent or let the turn time go by; an absent player hears it is absent.
            private void StartTurnClock()
            {
                turnTimer?.Dispose();
                turnTimer = null;
                var player = players[turn];
                if ((!player.Absent && rules.TurnSeconds <= 0) || players.All(candidate => candidate.Absent || candidate.Left))
                    return;
                int step = Step;
                turnTimer = new Timer(_ =>
                {
                    lock (server.gate)
                    {
                        if (Ended || Step != step || state == State.Finish || !server.rooms.Contains(room))
                            return;
                        if (!player.Absent)
                            SetAbsent(player.User, true);
                        lastParameters = new SFSObject();
                        lastParameters.PutUtfString(RequestId, "timeTurnEnd");
                        PassTurn();
                        Publish();
                    }
                }, null, (player.Absent ? rules.NextTurnSeconds : rules.TurnSeconds + rules.NextTurnSeconds) * 1000, Timeout.Infinite);
            }

            private void PassTurn()
            {
                players[turn].ConsecutiveSpins = 0;
                do
                    turn = (turn + 1) % players.Length;
                while (players[turn].Left);
                Set(State.Choose, Action.NextTurn);
            }

            private void Apply(ISFSObject spun, Action action)
            {
                var player = players[turn];
                switch ((Prize)spun.GetInt("prizeType"))
                {
                    case Prize.Random:
                        Set(State.ChooseRandom, action);
                        break;
                    case Prize.Bankrupt:
                        player.PointsBeforeBankrupt = player.Points;
                        player.Points = 0;
                        Set(player.Wilds > 0 ? State.ChooseWild : State.EndTurn, action);
                        break;
                    case Prize.LoseTurn:
                        Set(player.Wilds > 0 ? State.ChooseWild : State.EndTurn, action);
                        break;
                    case Prize.Wild:
                        player.Wilds++;
                        Set(State.ChooseConsonant, action);
                        break;
                    default:
                        Set(State.ChooseConsonant, action);
                        break;
                }
            }

            private void Set(State next, Action action)
            {
                previous = state == State.New ? State.None : state;
                state = next;
                last = action;
            }

            private void Remember(ISFSObject p, string request)
            {
                lastParameters = Copy(p);
                lastParameters.PutUtfString(RequestId, request);
            }

            private void Letter(string letter, int found, ISFSObject letterPrize)
            {
                lastChar = letter;
                if (found > 0)
                    lastValidChar = letter;
                lastCharResult = new SFSObject();
                lastCharResult.PutInt("frequency", found);
                lastCharResult.PutInt("player", turn);
                lastCharResult.PutSFSObject("prize", letterPrize);
            }

            private void FinishIfSolved()
            {
                if (cells.All(cell => cell.Revealed))
                {
                    state = State.Finish;
                    EndRound();
                }
            }

            private int Reveal(string letter)
            {
                int found = 0;
                foreach (var cell in cells.Where(cell => !cell.Revealed && cell.Plain == letter))
                {
                    cell.Revealed = true;
                    found++;
                    if (cell == mysteryCell)
                    {
                        server.Give(players[turn].User.Account, "wof.mysteryprize", mystery.GetSFSObject("benefit"));
                        server.handlers["store.gifts"](players[turn].User, new SFSObject(), room);
                        mysteryCell = null;
                        mystery = new SFSObject();
                        mystery.PutInt("positionX", -1);
                        mystery.PutInt("positionY", -1);
                        mysteryChanged = true;
                    }
                }
                return found;
            }

            // Scores the round of the solver (players[turn]) and tells the round or game end after the Finish status.
            private void EndRound()
            {
                var results = new SFSArray();
                for (int seat = 0; seat < players.Length; seat++)
                {
                    var player = players[seat];
                    if (seat == turn)
                        player.Total += player.Points;
                    var result = new SFSObject();
                    result.PutByte("id", (byte)seat);
                    result.PutInt("points", seat == turn ? player.Points : 0);
                    result.PutBool("resolve", seat == turn);
                    result.PutBool("winner", seat == turn);
                    results.AddSFSObject(result);
                }
                var roundResult = new SFSObject();
                roundResult.PutInt("points", players[turn].Points);
                roundResult.PutSFSArray("playerResults", results);
                roundResults.AddSFSObject(roundResult);
                bool finished = round >= room.Settings.Rounds;
                Ended = finished;
                // In pairs games seats 0 and 2 play against 1 and 3, and a pair wins together.
                Func<int, int> score = seat => room.Settings.Pairs
                    ? Enumerable.Range(0, players.Length).Where(other => other % 2 == seat % 2).Sum(other => players[other].Total) : players[seat].Total;
                var best = Enumerable.Range(0, players.Length).Max(score);
                var winners = Enumerable.Range(0, players.Length).Where(seat => score(seat) == best).ToArray();
                foreach (var user in room.Users)
                {
                    var w = new SFSObject();
                    w.PutBool("finished", finished);
                    w.PutSFSArray("roundResults", roundResults);
                    if (finished)
                    {
                        var seat = Array.FindIndex(players, player => player.User == user);
                        bool won = winners.Contains(seat);
                        long points = seat < 0 ? 0 : server.Multiply(user, "lobby.multiplicator", won ? rules.WinnerPoints : rules.PlayerPoints);
                        long coins = won ? server.Multiply(user, "lobby.multiplicator.coins", rules.WinnerCoins + room.Settings.Bet * players.Length / winners.Length) : 0;
                        if (seat >= 0)
                        {
                            var account = user.Account;
                            account.Stake = coins;
                            int level = account.Level;
                            account.GamesPlayed++;
                            account.GamesWon += won ? 1 : 0;
                            account.Points += points;
                            account.WeekPoints += points;
                            account.Coins += coins;
                            if (account.Level > level)
                            {
                                var levelUp = new SFSObject();
                                levelUp.PutInt("l", account.Level);
                                levelUp.PutSFSArray("ben", new SFSArray());
                                server.SendExtension(user, "lobby.levelUp", levelUp);
                                server.SendLevel(user);
                            }
                        }
                        w.PutIntArray("w", winners);
                        w.PutLong("pl", points);
                        w.PutLong("cl", coins);
                    }
                    else
                        w.PutInt("time", rules.NextRoundMilliseconds);
                    pendingRoundEnd.Add(new KeyValuePair<User, ISFSObject>(user, w));
                }
                if (finished)
                {
                    server.AwardAchievements(room.Settings.Seats);
                    server.EndTournamentGame(room, winners);
                }
                if (!finished)
                    timer = new Timer(_ =>
                    {
                        lock (server.gate)
                        {
                            if (server.rooms.Contains(room))
                                StartRound();
                        }
                    }, null, rules.NextRoundMilliseconds, Timeout.Infinite);
                else
                    timer = new Timer(_ =>
                    {
                        lock (server.gate)
                        {
                            foreach (var user in room.Users.Where(user => user.Account.Stake > 0))
                                server.OfferDoubleOrNothing(user, room);
                        }
                    }, null, rules.DoubleOrNothingSeconds * 1000, Timeout.Infinite);
            }

            private readonly List<KeyValuePair<User, ISFSObject>> pendingRoundEnd = new List<KeyValuePair<User, ISFSObject>>();

            // One room-variable update: step, then the round's persistent data when given, the mystery prize when it changed,
            // then the status; autoMove tells the server plays the turn of the absent player in turn.
            private void Publish(ISFSObject persistent = null)
            {
                var vars = new SFSObject();
                vars.PutInt("step", ++Step);
                if (persistent != null)
                    vars.PutSFSObject("wheelOfFortunePersistent", persistent);
                if (mysteryChanged)
                    vars.PutSFSObject("mysteryPrize", mystery);
                mysteryChanged = false;
                vars.PutBool("autoMove", state != State.Finish && players[turn].Absent);
                vars.PutSFSArray("roundResults", roundResults);
                vars.PutSFSObject("wheelOfFortuneStatus", Status());
                server.SetRoomVariables(room, vars);
                foreach (var (user, w) in pendingRoundEnd)
                {
                    server.SendExtension(user, "w", w, room);
                    if (w.GetBool("finished") && players.Any(player => player.User == user))
                        server.SendOwnVariables(user);
                }
                pendingRoundEnd.Clear();
                if (!Ended && state != State.Finish)
                    StartTurnClock();
                else
                    turnTimer?.Dispose();
            }

            private SFSObject Status()
            {
                var status = new SFSObject();
                status.PutByteArray("st", new ByteArray(new[] { (byte)(state + 1), (byte)turn, (byte)0, (byte)0,
                    previous == State.None ? (byte)128 : (byte)(previous + 1), last == Action.None ? (byte)128 : (byte)(last + 1) }));
                status.PutUtfString("hint", phrase.Hint ?? "");
                status.PutUtfString("topic", phrase.Topic ?? "");
                status.PutUtfStringArray("basicPanel", cells.Select(cell => cell.Revealed ? cell.Plain : "").ToArray());
                var complex = new SFSArray();
                for (int row = 0; row < RowWidths.Length; row++)
                {
                    var line = Enumerable.Repeat("¬", RowWidths[row]).ToArray();
                    // A hidden letter's cell is empty: the client types its solve attempt into the empty cells.
                    foreach (var cell in cells.Where(cell => cell.Row == row))
                        line[cell.Column] = cell.Revealed ? cell.Display : "";
                    complex.AddUtfStringArray(line);
                }
                status.PutSFSArray("complexPanel", complex);
                status.PutUtfStringArray("usedConsonantsPanel", usedConsonants.ToArray());
                status.PutUtfStringArray("usedVowelsPanel", usedVowels.ToArray());
                status.PutUtfStringArray("lastSolution", lastSolution);
                status.PutUtfString("lastCharPanel", lastChar);
                status.PutUtfString("lastValidCharPanel", lastValidChar);
                var statuses = new SFSArray();
                for (int seat = 0; seat < players.Length; seat++)
                {
                    var player = players[seat];
                    var playerStatus = new SFSObject();
                    playerStatus.PutInt("id", seat);
                    playerStatus.PutInt("points", player.Points);
                    playerStatus.PutInt("wilds", player.Wilds);
                    playerStatus.PutInt("pointsBeforeBankrupt", player.PointsBeforeBankrupt);
                    playerStatus.PutBool("superWild", player.SuperWild);
                    playerStatus.PutInt("consecutiveSpins", player.ConsecutiveSpins);
                    statuses.AddSFSObject(playerStatus);
                }
                status.PutSFSArray("playersStatus", statuses);
                if (lastSpin != null)
                    status.PutSFSObject("lastSpin", lastSpin);
                if (lastCharResult != null)
                    status.PutSFSObject("lastCharResult", lastCharResult);
                if (lastParameters != null)
                    status.PutSFSObject("lastParameters", lastParameters);
                return status;
            }

            // Lays the phrase out on the 12/14/14/12 board: words wrapped to the rows, each line centred.
            private List<Cell> Layout(string text)
            {
                var words = text.ToUpperInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                foreach (int start in new[] { 1, 0 })
                {
                    var lines = new List<string>();
                    foreach (var word in words)
                    {
                        int row = start + lines.Count - 1;
                        if (lines.Count > 0 && lines[^1].Length + 1 + word.Length <= RowWidths[row])
                            lines[^1] += " " + word;
                        else
                            lines.Add(word);
                    }
                    if (start + lines.Count > RowWidths.Length || lines.Where((line, i) => line.Length > RowWidths[start + i]).Any())
                        continue;
                    var result = new List<Cell>();
                    for (int i = 0; i < lines.Count; i++)
                    {
                        int offset = (RowWidths[start + i] - lines[i].Length) / 2;
                        // The space of a line break ends its line where the row has room: the client reads the answer from the cells.
                        var line = i < lines.Count - 1 && offset + lines[i].Length < RowWidths[start + i] ? lines[i] + " " : lines[i];
                        for (int column = 0; column < line.Length; column++)
                        {
                            var glyph = line[column].ToString();
                            result.Add(new Cell { Row = start + i, Column = offset + column, Display = glyph, Plain = Plain(glyph), Revealed = !char.IsLetter(glyph[0]) });
                        }
                    }
                    return result;
                }
                throw new InvalidOperationException("Phrase does not fit the board: " + text);
            }

            // The plain form of letters: the alphabet's own letters stay (Ñ), others lose their accents (Á -> A).
            private string Plain(string text)
            {
                var builder = new StringBuilder();
                foreach (var character in text.ToUpperInvariant())
                {
                    var letter = character.ToString();
                    builder.Append(alphabet.Consonants.Contains(letter) || alphabet.Vowels.Contains(letter)
                        ? letter : letter.Normalize(NormalizationForm.FormD).Substring(0, 1));
                }
                return builder.ToString();
            }

            private static SFSObject Copy(ISFSObject source)
            {
                var copy = new SFSObject();
                foreach (var key in source.GetKeys())
                    copy.Put(key, source.GetData(key));
                return copy;
            }

            private class Player
            {
                public User User;
                public int Points, Wilds, PointsBeforeBankrupt, ConsecutiveSpins, Total;
                public bool SuperWild, Left, Absent;
            }

            private class Cell
            {
                public int Row, Column;
                public string Display, Plain;
                public bool Revealed;
            }
        }
    }
}
