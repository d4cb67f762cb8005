/*
 * Wraps a server object for a tournament; each UpdateObject rebuilds Rounds from its "rounds"
 * array as TournamentRound wrappers.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio.Tournaments
{
    public class Tournament : SFSObjectWrapper<Tournament>
    {
        public Tournament(ISFSObject raw) : base(raw) { }

        public List<TournamentRound> Rounds { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            Rounds = SFSObjectWrapper<TournamentRound>.CreateFromArray(GetCollection("rounds", null));
        }
    }
}
