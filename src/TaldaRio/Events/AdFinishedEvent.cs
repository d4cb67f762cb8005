namespace TaldaRio.Events
{
    /// <summary>
    /// An ad was shown; Success if it was watched to the end.
    /// </summary>
    public class AdFinishedEvent : IEvent
    {
        public bool Success { get; private set; }

        public AdFinishedEvent(bool success)
        {
            Success = success;
        }
    }
}
