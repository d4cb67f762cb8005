/*
 * The two answers a user can give to a campaign's current action decision.
 */
namespace TalsaVik.Actors.Campaign
{
    public enum ActionDecisionType
    {
        ACCEPT,
        REJECT
    }
}
