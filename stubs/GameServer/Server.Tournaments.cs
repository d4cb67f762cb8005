// Stand-in for the game's servers: the data file's tournament (tournament.info, tournament.next, tournament.join,
// room.playTournament). Its rounds run one after the other from the server's start. A player joins at the running round and
// plays each round in a game of that round's tournament players, one game a round: winning it moves the player on to the next
// round (tournament.winRound), winning the last one wins the tournament (tournament.winTournament, and the data file's prize
// as a give.tournament.winner gift); losing it (tournament.loseRound), leaving it or missing a round puts the player out.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
    public partial class Server
    {
        // The round of a player out of the tournament, or playing a round's game until it is won.
        private const int OutOfTournament = -1;

        private readonly long tournamentStart = Now;
        // The round each joined player may play next.
        private readonly Dictionary<Account, int> tournamentRounds = new Dictionary<Account, int>();

        private void RegisterTournamentHandlers()
        {
            handlers["tournament.info"] = (user, p, room) => SendExtension(user, "tournament.info", TournamentStatus(user.Account));
            handlers["tournament.next"] = (user, p, room) => SendExtension(user, "tournament.next", TournamentStatus(user.Account));
            handlers["tournament.join"] = (user, p, room) =>
            {
                if (ActiveRound() >= 0 && !tournamentRounds.ContainsKey(user.Account))
                    tournamentRounds[user.Account] = ActiveRound();
                SendExtension(user, "tournament.join", TournamentStatus(user.Account));
            };
            handlers["room.playTournament"] = (user, p, room) =>
            {
                int round = ActiveRound();
                if (round < 0 || !tournamentRounds.TryGetValue(user.Account, out var next) || next != round)
                {
                    SendError(user, "room.playTournament", ErrorRoomNotAvailable);
                    return;
                }
                tournamentRounds[user.Account] = OutOfTournament;
                var settings = ReadSettings(user, p, false);
                settings.TournamentRound = round;
                PlayNow(user, settings);
            };
        }

        // The end of a tournament round's game: its winners go on to the next round or win the tournament, the others are out.
        internal void EndTournamentGame(Room room, int[] winners)
        {
            int round = room.Settings.TournamentRound;
            if (round < 0)
                return;
            for (int seat = 0; seat < room.Settings.Seats.Length; seat++)
            {
                var user = room.Settings.Seats[seat];
                var result = new SFSObject();
                if (!winners.Contains(seat))
                {
                    SendExtension(user, "tournament.loseRound", result);
                    continue;
                }
                tournamentRounds[user.Account] = round + 1;
                if (round + 1 < Data.Tournament.RoundMinutes.Length)
                {
                    result.PutLong("nextRound", round + 1);
                    SendExtension(user, "tournament.winRound", result);
                }
                else
                {
                    Give(user.Account, "give.tournament.winner", GameData.ToObject(Data.Tournament.Prize));
                    SendExtension(user, "tournament.winTournament", result);
                }
            }
        }

        // The tournament with its rounds (start, end in server ms; active), when the data file holds one, and the player's place
        // in it: joined, playing (in a round's game, waiting for the next round or out), winner, free.
        private SFSObject TournamentStatus(Account account)
        {
            var status = new SFSObject();
            bool joined = tournamentRounds.TryGetValue(account, out var next);
            if (Data.Tournament != null)
            {
                var rounds = new SFSArray();
                long end = tournamentStart;
                for (int index = 0; index < Data.Tournament.RoundMinutes.Length; index++)
                {
                    var round = new SFSObject();
                    round.PutLong("start", end);
                    end += Data.Tournament.RoundMinutes[index] * 60000L;
                    round.PutLong("end", end);
                    round.PutBool("active", index == ActiveRound());
                    rounds.AddSFSObject(round);
                }
                var tournament = new SFSObject();
                tournament.PutSFSArray("rounds", rounds);
                status.PutSFSObject("tournament", tournament);
            }
            status.PutBool("joined", joined);
            status.PutBool("playing", joined && next != ActiveRound());
            status.PutBool("winner", joined && next == Data.Tournament.RoundMinutes.Length);
            status.PutBool("free", Data.Tournament != null && Data.Tournament.Free);
            return status;
        }

        // The round running now, or -1 when the data file holds no tournament or its last round is over.
        private int ActiveRound()
        {
            long end = tournamentStart;
            for (int round = 0; Data.Tournament != null && round < Data.Tournament.RoundMinutes.Length; round++)
            {
                end += Data.Tournament.RoundMinutes[round] * 60000L;
                if (Now < end)
                    return round;
            }
            return -1;
        }
    }
}
