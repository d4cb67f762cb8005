// Stand-in for the TrialPay offer-wall SDK for Unity: records its initialisation and the touchpoints opened; shows no
// offer wall and sends nothing.
using System;
using System.Collections.Generic;

public static class TrialPay
{
    public static bool IsInitialized { get; private set; }
    public static List<string> OpenedTouchpoints { get; } = new List<string>();

    public static void Initialize(string appKey, string userId)
    {
        IsInitialized = true;
    }

    public static void OpenTouchpoint(string touchpointName, Action<bool> onOpened)
    {
        OpenedTouchpoints.Add(touchpointName);
        onOpened(true);
    }
}
