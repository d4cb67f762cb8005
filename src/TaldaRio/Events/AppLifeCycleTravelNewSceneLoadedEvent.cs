/*
 * Adds no data to the base scene pair; dispatch matches this exact type.
 */
namespace TaldaRio.Events
{
    public class AppLifeCycleTravelNewSceneLoadedEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelNewSceneLoadedEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }
}
