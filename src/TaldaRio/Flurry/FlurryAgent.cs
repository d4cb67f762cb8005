/*
 * Starts a Flurry analytics session for the given app id; a null or empty id logs a tracking
 * warning and starts nothing.
 */
using FlurrySDK;

namespace TaldaRio.Flurry
{
    public static class FlurryAgent
    {
        public static void InitFlurry(string appId)
        {
            if (string.IsNullOrEmpty(appId))
            {
                PSLog.W(CommonLogCategories.Tracking)(PSLog.Format("Flurry app id not found, Flurry disabled"));
                return;
            }

            FlurryAnalytics.StartSession(appId);
        }
    }
}
