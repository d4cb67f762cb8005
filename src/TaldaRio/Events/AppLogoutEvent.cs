/*
 * Carries no data; listeners react only to this type being dispatched.
 */
namespace TaldaRio.Events
{
    public class AppLogoutEvent : IEvent
    {
    }
}
