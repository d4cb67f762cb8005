/*
 * Adds no data to the scene pair; dispatch matches this exact type.
 */
namespace TaldaRio.Events
{
    public class AppLifeCycleTravelPreLoadSceneEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelPreLoadSceneEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }
}
