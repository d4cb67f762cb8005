/*
 * Campaign action kinds; UNDEFINED is value 0, so any unset field holds it.
 */
namespace TaldaRio.Model.Campaign
{
    public enum ActionType
    {
        UNDEFINED,
        NATIVE,
        HTML,
        COMMAND
    }
}
