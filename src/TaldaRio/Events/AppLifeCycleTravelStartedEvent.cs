/*
 * Adds nothing to the scene pair; listeners must subscribe to this type.
 */
namespace TaldaRio.Events
{
    public class AppLifeCycleTravelStartedEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelStartedEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }
}
