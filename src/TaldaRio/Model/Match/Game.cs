namespace TaldaRio.Model.Match
{
    /// <summary>
    /// A match of the player's friends, from the matches list.
    /// </summary>
    public class Game : SFSObjectWrapper<Game>
    {
        public Game(object obj) : base(obj) { }
    }
}
