/*
 * Carries one flag, PauseStatus, fixed in the constructor and read-only afterwards.
 */
namespace TaldaRio.Events
{
    public class AppLifeCyclePauseEvent : IEvent
    {
        public bool PauseStatus { get; private set; }

        public AppLifeCyclePauseEvent(bool pauseStatus)
        {
            PauseStatus = pauseStatus;
        }
    }
}
