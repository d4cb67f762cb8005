using System;
using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

namespace PriroVio
{
  /// <summary>
  /// Hosts the device services: the inbox, push notifications, vibration and native sharing.
  /// </summary>
  public class VelteVioController : PersistentSingleton<VelteVioController, ShowInHierarchy>
  {
    /// <summary>
    /// Actions waiting to run, with the time they are due.
    /// </summary>
    private readonly List<KeyValuePair<float, Action>> deferredActions = new List<KeyValuePair<float, Action>>();

    public InboxController InboxController { get; private set; }

    public PushController PushController { get; private set; }

    public VibrationController VibrationController { get; private set; }

    public ShareController ShareController { get; private set; }

    protected override void OnAwake()
    {
      base.OnAwake();

      InboxController = gameObject.AddComponent<InboxController>();
      PushController = gameObject.AddComponent<PushController>();
      VibrationController = new VibrationController();
      ShareController = new ShareController();
    }

    /// <summary>
    /// Runs the action after the given delay.
    /// </summary>
    public void AddDeferredAction(Action action, float delaySeconds)
    {
      deferredActions.Add(new KeyValuePair<float, Action>(Time.time + delaySeconds, action));
    }

    void Update()
    {
      // Due actions may defer themselves again, so they are taken out before they run.
      var dueActions = deferredActions.FindAll(deferred => deferred.Key <= Time.time);
      deferredActions.RemoveAll(deferred => deferred.Key <= Time.time);
      foreach (var deferred in dueActions)
      {
        deferred.Value();
      }
    }

    public void OnReceivedGlobalProperties()
    {
      PushController.SetupNotifications();
    }

    public void OnConnection()
    {
      PushController.RegisterDevice();
    }

    public void OnConnectionLost()
    {
      InboxController.FlushMessages();
    }
  }
}
