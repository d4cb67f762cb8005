/*
 * Adds no data beyond the scene pair; listeners subscribe to this type itself.
 */
namespace TaldaRio.Events
{
    public class AppLifeCycleTravelOutroCompletedEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelOutroCompletedEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }
}
