namespace TaldaRio.Tournaments
{
    public class TournamentRound : SFSObjectWrapper<TournamentRound>
    {
        public TournamentRound(object obj) : base(obj) { }

        /// <summary>
        /// Server time in milliseconds.
        /// </summary>
        public long Start { get { return GetLong("start", 0); } }

        /// <summary>
        /// Server time in milliseconds.
        /// </summary>
        public long End { get { return GetLong("end", 0); } }

        public bool Active { get { return GetBool("active", false); } }
    }
}
