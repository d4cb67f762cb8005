using TaldaRio;
using UnityEngine;

public class CommunityNotificationsButton : NotificationsButton
{
    protected override void OnAwake()
    {
        base.OnAwake();
        BlockInput = true;
    }

    public int UnreadNotifications { get; private set; }

    protected override int GetNotificationNumber()
    {
        return UnreadNotifications;
    }
}
