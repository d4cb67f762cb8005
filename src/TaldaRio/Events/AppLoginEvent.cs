/*
 * Carries no data; only its type matters when listeners receive it.
 */
namespace TaldaRio.Events
{
    public class AppLoginEvent : IEvent
    {
    }
}
