/*
 * Carries only the popup's name, fixed at construction and read-only afterwards.
 */
namespace TaldaRio.Events
{
    public class PopupOpenedEvent : IEvent
    {
        public string PopupName { get; private set; }

        public PopupOpenedEvent(string popupName)
        {
            PopupName = popupName;
        }
    }
}
