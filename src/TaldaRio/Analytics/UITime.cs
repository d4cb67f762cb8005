/*
 * Seven UI time values whose ToString gives lowercase names such as "game_waiting". The private
 * constructor allows no other instances, and the builder defaults to NONE.
 */
namespace TaldaRio.Analytics {
    public class UITime : StringEnum {
        private UITime(string name) : base(name) { }

        public static readonly UITime ENTRY = new UITime("entry");
        public static readonly UITime LOGIN = new UITime("login");
        public static readonly UITime LOBBY = new UITime("lobby");
        public static readonly UITime GAME_WAITING = new UITime("game_waiting");
        public static readonly UITime GAME_PLAYING = new UITime("game_playing");
        public static readonly UITime GAME_ENDED = new UITime("game_ended");
        public static readonly UITime NONE = new UITime("none");
    }
}
