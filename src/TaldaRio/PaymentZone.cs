/*
 * Where a payment belongs; NONE, value 0, is the enum's default.
 */
namespace TaldaRio
{
    public enum PaymentZone
    {
        NONE,
        TICKET_RECOVER,
        Coins,
        Credits,
        XP,
        Cash
    }
}
