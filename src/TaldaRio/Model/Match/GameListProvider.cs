/*
 * ListProvider of Game entries, adding nothing to the base provider.
 */
namespace TaldaRio.Model.Match
{
    public class GameListProvider : ListProvider<Game>
    {
    }
}
