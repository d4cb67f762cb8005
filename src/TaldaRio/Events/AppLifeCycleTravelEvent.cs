namespace TaldaRio.Events
{
    /// <summary>
    /// A step of the travel from one scene to another.
    /// </summary>
    public abstract class AppLifeCycleTravelEvent : IEvent
    {
        public string OldScene { get; private set; }
        public string NewScene { get; private set; }

        protected AppLifeCycleTravelEvent(string oldScene, string newScene)
        {
            OldScene = oldScene;
            NewScene = newScene;
        }
    }
}
