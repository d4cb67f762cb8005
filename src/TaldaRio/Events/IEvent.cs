namespace TaldaRio.Events
{
    /// <summary>
    /// An event sent through the GlobalEventManager.
    /// </summary>
    public interface IEvent
    {
    }
}
