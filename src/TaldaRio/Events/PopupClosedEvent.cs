/*
 * Carries only the popup's name, set in the constructor and read-only after.
 */
namespace TaldaRio.Events
{
    public class PopupClosedEvent : IEvent
    {
        public string PopupName { get; private set; }

        public PopupClosedEvent(string popupName)
        {
            PopupName = popupName;
        }
    }
}
