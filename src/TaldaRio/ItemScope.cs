/*
 * Names the three scopes an item can have: global, lobby and game.
 */
namespace TaldaRio
{
    public enum ItemScope
    {
        Global,
        Lobby,
        Game
    }
}
