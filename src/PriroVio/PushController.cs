using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

using UnityEngine;

namespace PriroVio
{
  // We rely on external JSON parser!
  using XUPorterJSON;

  /// <summary>
  /// Registers the device for push notifications, creates the backend SNS endpoint, and queues push
  /// messages until the game can execute them.
  /// </summary>
  public class PushController : MonoBehaviour, IUpdateHandler
  {
    /// <summary>
    /// Player prefs flag for checking if notifications are enabled.
    /// </summary>
    public const string EnablePushKey = "ps.config.push.enable";

    /// <summary>
    /// The pending push message.
    /// </summary>
    private List<PushMessage> pendingMessages = new List<PushMessage>();

    /// <summary>
    /// Gets the device token.
    /// </summary>
    public string DeviceToken { get; private set; }

    /// <summary>
    /// Gets a value indicating whether SNS is initialized or not.
    /// </summary>
    public bool Initialized { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance has endpoint.
    /// </summary>
    public bool HasEndpoint { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="PriroVio.PushController"/> is service active.
    /// </summary>
    /// <value><c>true</c> if is service active; otherwise, <c>false</c>.</value>
    public bool IsServiceActive
    {
      get
      {
        // All three are required. Clear resets each of them, and a backend failure calls
        // UnregisterDevice, which clears them.
        return Initialized && HasEndpoint && !string.IsNullOrEmpty(DeviceToken);
      }
    }

    /// <summary>
    /// Gets the ARN.
    /// </summary>
    public string ARN { get; private set; }

    /// <summary>
    /// Gets the uin.
    /// </summary>
    public string UID { get; private set; }

    /// <summary>
    /// Gets the session idfa.
    /// </summary>
    public string Idfa { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance is showing notifications in game.
    /// </summary>
    public bool EnableInAppNotifications { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance notifications always enbaled.
    /// </summary>
    public bool NotificationsAlwaysEnbaled { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="PriroVio.PushController"/> allow login notification.
    /// </summary>
    /// <value><c>true</c> if login notification; otherwise, <c>false</c>.</value>
    public bool NotificationsEnabled
    {
      get
      {
        // A missing preference defaults to 1, so notifications start out enabled. The
        // always-enabled flag overrides whatever is stored.
        return NotificationsAlwaysEnbaled || (PlayerPrefs.GetInt(EnablePushKey, 1) == 1);
      }
      set
      {
        // When notifications are always enabled, the setter forces true, so the stored preference
        // can never become 0.
        if (NotificationsAlwaysEnbaled)
        {
          value = true;
        }

        PlayerPrefs.SetInt(EnablePushKey, (!value) ? 0 : 1);
        GCMWrapper.EnableNotifications(value);
      }
    }

    /// <summary>
    /// Called on start of behaviour when enabled.
    /// </summary>
    void Start()
    {
      RegisterDevice();
      SetupNotifications();
      GameController.RegisterUpdateCallback(this);
    }

    public void SetupNotifications()
    {
      // Both global flags default to true when absent.
      NotificationsAlwaysEnbaled = GameController.GetGlobalFlag("game.notifications.alwaysenabled", true);
      EnableInAppNotifications = GameController.GetGlobalFlag("game.notifications.inappenabled", true);

      GCMWrapper.EnableNotifications(NotificationsEnabled);
      GCMWrapper.SetGameHost(ProjectSettings.GetGameHost());
      GCMWrapper.SetLocale(Locales.Instance.LocaleCode);
      GCMWrapper.SetPlatform(ProjectSettings.GetPlatformLabel());

    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    void OnDestroy()
    {
      GameController.UnregisterUpdateCallback(this);
    }

    #region IUpdateHandler implementation

    /// <summary>
    /// Unity on update callback handler.
    /// </summary>
    public void HandleUpdate()
    {
    }

    /// <summary>
    /// Unity on late update callback handler.
    /// </summary>
    public void HandleLateUpdate()
    {
      // The same lock guards AddPendingPushMessage, which may add entries while this loop runs.
      lock(pendingMessages)
      {
        // While processing is blocked, every queued message waits. Nothing is dropped.
        if (CanProcessMessages())
        {
          if (pendingMessages.Count > 0)
          {
            // The loop runs backwards so RemoveAt is safe. A message that reports Pending stays
            // queued and is executed again on the next late update.
            for(int i = pendingMessages.Count - 1; i >= 0; --i)
            {
              var pushMsg = pendingMessages[i];
              if (pushMsg.Execute() != PushMessage.PushActionResult.Pending)
              {
                // Message got executed, remove it from out queue!
                pendingMessages.RemoveAt(i);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Unity get update order.
    /// </summary>
    /// <returns>The update order.</returns>
    public virtual int GetUpdateOrder()
    {
      return 0;
    }

    /// <summary>
    /// Unity can update predicate.
    /// </summary>
    /// <returns><c>true</c>, if update was caned, <c>false</c> otherwise.</returns>
    public virtual bool CanUpdate()
    {
      return this.isActiveAndEnabled;
    }

    public bool CanProcessMessages()
    {
      // Messages run only with an active service, no scene travel in progress, a current non-login
      // scene, and no running connection job.
      return IsServiceActive &&
        Traveler.IsTraveling == false &&
        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null &&
        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene != null &&
        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLogin == false &&
        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.HasRunningJob() == false;
    }
    #endregion

    #region Instance API
    /// <summary>
    /// Registers the device.
    /// </summary>
    public void RegisterDevice()
    {
      PSLog.L(VelteVioLogCategories.PushController)(PSLog.Format("Registering device for push notifications"));

      // A device that already has a token, an initialization and an endpoint is not registered a
      // second time.
      if (IsServiceActive)
      {
        // Not need to re-register.
        PSLog.L(VelteVioLogCategories.PushController)(PSLog.Format("Device already registered"));
        return;
      }

      // State is reset first, so any failure below leaves IsServiceActive false.
      Clear();

      var projSettings = ProjectSettings.GetInstance();
      if (string.IsNullOrEmpty(projSettings.GameSettings.PushNotifications.GoogleConsoleProjectId))
      {
        PSLog.E(VelteVioLogCategories.PushController)(PSLog.Format("Failed to register, GoogleConsoleProjectId is null"));
        Clear();
        return;
      }

      // Register returning false is a failure. Success only arrives later, through the callback,
      // which stores the token and then calls OnRegistered.
      if (!GCMWrapper.Register((regId) => {
        this.DeviceToken = regId;

        OnRegistered();
      }, projSettings.GameSettings.PushNotifications.GoogleConsoleProjectId))
      {
        PSLog.E(VelteVioLogCategories.PushController)(PSLog.Format("Failed to register, GooglePlayService missing?"));
        Clear();
        return;
      }
    }

    /// <summary>
    /// Checks for device token.
    /// </summary>
    private void CheckForDeviceToken()
    {

    }

    /// <summary>
    /// Unregisters the device.
    /// </summary>
    public void UnregisterDevice()
    {
      PSLog.L(VelteVioLogCategories.PushController)(PSLog.Format("Unregistering device from push notifications"));

      // Without an initialized registration there is nothing to undo.
      if (!Initialized)
      {
        // Not need to re-register.
        PSLog.L(VelteVioLogCategories.PushController)(PSLog.Format("Device is not registered"));
        return;
      }

      Clear();

      GCMWrapper.Unregister();
    }

    /// <summary>
    /// Clear this instance.
    /// </summary>
    private void Clear()
    {
      DeviceToken = null;
      Initialized = false;
      HasEndpoint = false;
    }

    /// <summary>
    /// Event handler called after push notifications registration.
    /// </summary>
    private void OnRegistered()
    {
      // Initialization is retried every second until a locale code exists. Initialized becomes
      // true even when no IDFA is found; that case is only logged.
      if (ReadyToStart())
      {
        Initialized = true;

        Idfa = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FindAdvertisingId();
        if (Idfa == null)
        {
          PSLog.E(VelteVioLogCategories.PushController)(PSLog.Format("Failed to initialize SNS Push notifications because no IDFA could be found!"));
        }
      }
      else
      {
        VelteVioController.Instance.AddDeferredAction(OnRegistered, 1.0f);
      }
    }

    /// <summary>
    /// On travel to new scene completed.
    /// </summary>
    /// <param name="prevScene">Previous scene.</param>
    /// <param name="newScene">New scene.</param>
    public void OnTravelToSceneCompleted(string prevScene, string newScene)
    {
      // Reaching the login scene registers again. RegisterDevice returns early if the service is
      // already active.
      if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetSceneType() == Scene.SceneType.Login)
      {
        RegisterDevice();
      }
    }

    /// <summary>
    /// Determines whether this instance is ready to start.
    /// </summary>
    /// <returns><c>true</c> if this instance is ready to start; otherwise, <c>false</c>.</returns>
    private bool ReadyToStart()
    {
      return !string.IsNullOrEmpty(Locales.GetInstance().LocaleCode);
    }

    /// <summary>
    /// Creates the end point.
    /// </summary>
    /// <param name="isLogin">If set to <c>true</c> is login.</param>
    public void CreateEndPoint(bool isLogin)
    {
      // Both the token and the initialization are required. Otherwise the call is retried every
      // second with no limit.
      if (!string.IsNullOrEmpty(DeviceToken) && Initialized)
      {
        var projSettings = ProjectSettings.GetInstance();

        var url = string.Format("{0}/api/amazonSNS/createEndPoint", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost);

        var formData = new Dictionary<string, string>();
        if (isLogin)
        {
          // idUser is sent only for the login endpoint.
          formData.Add("idUser", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser.ToString());
        }

        formData.Add("idfa", Idfa);
        formData.Add("environment", ProjectSettings.GetPlatformLabel());
        formData.Add("gameName", ProjectSettings.GetGameName());
        formData.Add("idDevice", DeviceIdentification.Instance.GetTalsaVikDeviceId());

        if (projSettings.IsAffiliate)
        {
          formData.Add("idAffiliate", projSettings.GameSettings.CloneSettings.AffiliateId);
        }
        formData.Add("locale", Locales.GetInstance().LocaleCode);
        formData.Add("deviceToken", DeviceToken);

        var www = HTTPClient.GetInstance().SendForm(url, formData, null, (response) => {

          if (response.HasError)
          {
            PSLog.E(VelteVioLogCategories.PushController)(PSLog.Format("Failed to setup SNS Endpoint with backend: {0}", response.DisplayError));
            // A failed request unregisters the device, which clears its state. IsServiceActive
            // then stays false until the next registration.
            UnregisterDevice();
          }
          else
          {
            var jsonRes = response.Data.hashtableFromJson();
            // Success is the "success" field read as text and compared to "true" without regard to
            // case.
            if (jsonRes != null &&
                jsonRes.Contains("success") && jsonRes["success"].ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
              PSLog.L(VelteVioLogCategories.PushController)(PSLog.Format("SNS Endpoint created: {0} (isLogin:{1})", response.Data, isLogin));

              // We succeeded, get the returned ARN value.
              ARN = jsonRes.Contains("endPointArn") ? jsonRes["endPointArn"].ToString() : ARN;
              // A missing key keeps the previous value instead of clearing it.
              UID = jsonRes.Contains("uid") ? jsonRes["uid"].ToString() : UID;
              // This is the only place HasEndpoint becomes true, and it completes the
              // IsServiceActive condition.
              HasEndpoint = true;
            }
            else
            {
              // The error falls back to a generic reason when the response has no JSON or no
              // reason field.
              var reason = jsonRes == null || !jsonRes.ContainsKey("reason") ? "unknown error" : jsonRes["reason"];
              PSLog.E(VelteVioLogCategories.PushController)(PSLog.Format("Failed to setup SNS Endpoint with backend: {0}", reason));
              UnregisterDevice();
            }
          }

        }, GameController.PS_WWW_TIMEOUT);

        // The request is logged only when SendForm returned a request object.
        if (www != null)
        {
          PSLog.L(VelteVioLogCategories.PushController)(PSLog.Format("Creating SNS {0} Endpoint: {1}?{2}", isLogin ? "Login" : "Device", www.url, formData.ToUrl()));
        }

      }
      else
      {
        // Invalid state, try again later!
        VelteVioController.Instance.AddDeferredAction(() => { CreateEndPoint(isLogin); }, 1.0f);
      }
    }

    /// <summary>
    /// Adds the pending push message.
    /// </summary>
    /// <param name="message">Message.</param>
    public void AddPendingPushMessage(PushMessage message)
    {
      // Null messages and messages with UnknownAction are dropped. A message already queued, as
      // judged by Contains, is not added twice.
      if (message != null && message.ActionType != PushMessage.PushActionType.UnknownAction)
      {
        lock(pendingMessages)
        {
          if (!pendingMessages.Contains(message))
          {
            pendingMessages.Add(message);
          }
        }
      }
    }

    /// <summary>
    /// Call back to native layer to confirm the message has been handled.
    /// </summary>
    /// <param name="message">Message.</param>
    public void NotifyPushMessageProcessed(PSMessage<PushMessage> message)
    {
      if (message != null && message.PayLoad != null && message.PayLoad.IsValid())
      {
        // A message the native layer already handled is stored as auto-processed.
        VelteVioController.Instance.InboxController.AddMessage(new InboxController.InboxMessage(message.PayLoad).SetAutoProcess(true));
      }
    }

    /// <summary>
    /// Notifies that a push notification was received.
    /// </summary>
    /// <param name="message">Message.</param>
    public void NotifyPushMessage(PSMessage<PushMessage> message)
    {
      // With in-app notifications off, a received push is not added to the inbox.
      if (message != null && message.PayLoad != null && message.PayLoad.IsValid() && EnableInAppNotifications)
      {
        VelteVioController.Instance.InboxController.AddMessage(new InboxController.InboxMessage(message.PayLoad).SetShowNotification(true));
      }
    }

    /// <summary>
    /// Notifies a push that wasn't handled by native layer.
    /// </summary>
    /// <param name="message">Message.</param>
    public void NotifyNativeInitialized(string message)
    {
      List<InboxController.InboxMessage> messageList = new List<InboxController.InboxMessage>();
      var json = message.hashtableFromJson();
      if (json.ContainsKey("ps.push.msglog"))
      {
        var msgLog = json["ps.push.msglog"] as ArrayList;
        foreach(var msgData in msgLog)
        {
          var table = msgData as Hashtable;
          // Entries that are not tables are skipped.
          if (table != null)
          {
            var pushMsg = new PushMessage(table);
            var inboxMessage = new InboxController.InboxMessage(pushMsg);
            messageList.Add(inboxMessage);
          }
        }
      }

      // The inbox is called only when at least one message was read.
      if (messageList.Count > 0)
      {
        VelteVioController.Instance.InboxController.AddMessages(messageList);
      }
    }
    #endregion
  }
}
