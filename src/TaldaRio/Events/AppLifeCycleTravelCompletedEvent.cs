/*
 * Adds nothing to the scene pair; listeners must subscribe to this exact type.
 */
namespace TaldaRio.Events
{
    public class AppLifeCycleTravelCompletedEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelCompletedEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }
}
