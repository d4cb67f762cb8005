using TaldaRio;
using UnityEngine;

namespace PriroVio
{
  /// <summary>
  /// Vibrates the device through Android's vibrator service.
  /// </summary>
  public class VibrationController
  {
    /// <summary>
    /// Vibrates with the given pattern.
    /// </summary>
    /// <param name="pattern">Milliseconds to wait, vibrate, wait, vibrate...</param>
    /// <param name="repeat">Index in the pattern to repeat from, or -1 to play it once.</param>
    public void Vibrate(long[] pattern, int repeat)
    {
      if (Application.platform != RuntimePlatform.Android)
      {
        return;
      }

      try
      {
        var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        var vibrator = activity.Call<AndroidJavaObject>("getSystemService", "vibrator");
        if (vibrator != null)
        {
          vibrator.Call("vibrate", pattern, repeat);
        }
      }
      catch (AndroidJavaException e)
      {
        PSLog.W(VelteVioLogCategories.VelteVio)(PSLog.Format("Failed to vibrate: {0}", e.Message));
      }
    }
  }
}
