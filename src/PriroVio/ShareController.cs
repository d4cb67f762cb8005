/*
 * Shares a link only on Android; on any other platform it logs a warning and does nothing.
 */
using TaldaRio;
using UnityEngine;

namespace PriroVio
{
  /// <summary>
  /// Shares through the device's native share dialog.
  /// </summary>
  public class ShareController
  {
    /// <summary>
    /// Opens the share dialog with the given link.
    /// </summary>
    public void ShareUrl(string url, string title)
    {
      if (Application.platform != RuntimePlatform.Android)
      {
        PSLog.W(VelteVioLogCategories.VelteVio)(PSLog.Format("Native share is not available on {0}", Application.platform));
        return;
      }

      try
      {
        var intentClass = new AndroidJavaClass("android.content.Intent");
        // ACTION_SEND with plain text: the title fills the subject and the link fills the body.
        var intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.SEND");
        intent.Call<AndroidJavaObject>("setType", "text/plain");
        intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.SUBJECT", title);
        intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", url);

        var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        // The chooser, titled with the same text, lets the player pick the receiving app, and it
        // is started from Unity's current activity.
        activity.Call("startActivity", intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, title));
      }
      catch (AndroidJavaException e)
      {
        // Java errors are logged and not rethrown, so the caller gets no sign of the failure.
        PSLog.W(VelteVioLogCategories.VelteVio)(PSLog.Format("Failed to share {0}: {1}", url, e.Message));
      }
    }
  }
}
