using System;

namespace PriroVio
{
  /// <summary>
  /// Bridge to the native Google Cloud Messaging push plugin.
  /// </summary>
  public static class GCMWrapper
  {
    public static void EnableNotifications(bool enabled)
    {
      GCM.EnableNotifications(enabled);
    }

    public static void SetGameHost(string gameHost)
    {
      GCM.SetGameHost(gameHost);
    }

    public static void SetLocale(string locale)
    {
      GCM.SetLocale(locale);
    }

    public static void SetPlatform(string platform)
    {
      GCM.SetPlatform(platform);
    }

    /// <summary>
    /// Registers the device with the sender id; false when the device can't (no Google Play services).
    /// </summary>
    public static bool Register(Action<string> onRegistrationId, string senderId)
    {
      return GCM.Register(senderId, onRegistrationId);
    }

    public static void Unregister()
    {
      GCM.Unregister();
    }
  }
}
