using System;
using TaldaRio;
using UnityEngine;

public class CommunityNotificationsBadge : Node
{
    private const int MaxDisplayedUnreadNotifications = 99;
    private int badgeValue;

    public tk2dSprite backgroundSprite;

    public int Value
    {
        get { return badgeValue; }
        set { UpdateBadgeValue(value); }
    }

    public tk2dTextMesh valueLabel;

    protected override void OnActiveChanged(bool bEnable)
    {
        SetEnabled(bEnable);
        if (bEnable)
            UpdateBadgeValue(badgeValue);
    }

    private void SetEnabled(bool value)
    {
        backgroundSprite.GetComponent<Renderer>().enabled = value;
        valueLabel.GetComponent<Renderer>().enabled = value;
    }

    private void UpdateBadgeValue(int value)
    {
        badgeValue = value;
        valueLabel.text = Math.Min(value, MaxDisplayedUnreadNotifications).ToString();
        SetEnabled(enabled && value > 0);
    }
}
