// Stand-in for the SmartFoxServer 2X client API: the invitation and match namespaces the game imports (no member used;
// invitations and matching go through extension requests of stubs/GameServer).
namespace Sfs2X.Entities.Invitation
{
    public interface Invitation
    {
    }
}

namespace Sfs2X.Entities.Match
{
    public class MatchExpression
    {
    }
}
