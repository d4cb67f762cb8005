/*
 * Shows the current scene's unread chat count as a notification number and toggles the full chat
 * when touched, using the chat widget captured on start.
 */
using UnityEngine;

namespace TaldaRio
{
    public class ChatNotificationButton : NotificationsButton
    {
        public WidgetChat OwnerChat { get; private set; }

        protected override void OnStart()
        {
            base.OnStart();

            OwnerChat = Node.CurrentScene.ChatWidget;
        }

        protected override void NotifyTouched()
        {
            base.NotifyTouched();

            if (OwnerChat != null)
            {
                OwnerChat.RequestToggleFullChat();
            }
        }

        protected override int GetNotificationNumber()
        {
            // The count is zero when there is no chat widget or the button is inactive.
            return OwnerChat && IsActive ? OwnerChat.UnreadMessages : 0;
        }
    }
}
