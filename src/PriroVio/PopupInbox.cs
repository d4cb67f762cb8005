using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
  /// <summary>
  /// Popup inbox.
  /// </summary>
  public class PopupInbox : Popup
  {
    /// <summary>
    /// The spawn rate for spawning messages. How many messages should be spawned per tick.
    /// </summary>
    public const int SPAWN_RATE = 1;

    /// <summary>
    /// The message bar prefab.
    /// </summary>
    public GameObject WidgetMessageBar;

    /// <summary>
    /// Backing field for the scroll holder.
    /// </summary>
    private GameObject scrollHolder;

    /// <summary>
    /// Backing field for the messages label.
    /// </summary>
    private tk2dTextMesh lableMessages;

    /// <summary>
    /// Backing field for the information label.
    /// </summary>
    private tk2dTextMesh labelInformation;

    /// <summary>
    /// Backing field for the sprite loading sprinter.
    /// </summary>
    private Spinner spriteLoadingSprinner;

    /// <summary>
    /// Backing field for the list of messages.
    /// </summary>
    private List<GameObject> messageList = new List<GameObject>();

    /// <summary>
    /// Backing field for the list of pending messages to process.
    /// </summary>
    private List<InboxController.InboxMessage> pendingMessages = new List<InboxController.InboxMessage>();

    /// <summary>
    /// Backing field for the delete all button.
    /// </summary>
    private Button buttonDeleteAll;

    /// <summary>
    /// Gets a value indicating whether this <see cref="PriroVio.PopupInbox"/> is loading.
    /// </summary>
    /// <value><c>true</c> if loading; otherwise, <c>false</c>.</value>
    public bool IsLoading { get; private set; }

    #region Popup Implementation }
    /// <summary>
    /// Unity on awake callback.
    /// </summary>
    protected override void OnAwake()
    {
      base.OnAwake();

      GetChildButton("ButtonClose").Map<Button>((button) => {
        button.OnTouched = (btn) => {
          Close();
        };
      });

      buttonDeleteAll = GetChildButton("ButtonDeleteAll");

      buttonDeleteAll.Map<Button>((button) => {
        button.OnTouched = (btn) => {
          DeleteAll();
        };
      });

      // Removing the handler before adding it keeps it registered exactly once if OnAwake runs
      // again. Removing a handler that is not registered does nothing.
      VelteVioController.Instance.InboxController.OnMessageRemoved -= this.OnMessageDeleted;
      VelteVioController.Instance.InboxController.OnMessageRemoved += this.OnMessageDeleted;

      VelteVioController.Instance.InboxController.OnNewMessages -= this.OnNewMessages;
      VelteVioController.Instance.InboxController.OnNewMessages += this.OnNewMessages;

      lableMessages = GetChildLabel("LabelMessages");
      labelInformation = GetChildLabel("LabelInformation");
      labelInformation.SetActive(false);
      spriteLoadingSprinner = GetChildWidget<Spinner>("SpriteLoadingSprinner");
      scrollHolder = GetChildGameObject("ScrollHolder");

      // The popup is driven by OnUpdate and OnLateUpdate. Message bars are only spawned while it
      // stays registered here.
      GameController.RegisterUpdateCallback(this, true);
    }

    /// <summary>
    /// On popup intro actions.
    /// </summary>
    public override void IntroTween()
    {
      // The popup starts 1000 units below its resting point and springs up to the origin over one
      // second.
      transform.position = new Vector3(0.0f, -1000.0f, 0.0f);
      var introSequence = new NodeActionMoveTo(1.0f, Vector2.zero, false, new Interpolator.ElasticOut(0.6f));
      RunAction(introSequence);
    }

    /// <summary>
    /// Called when is about to be destroyed.
    /// </summary>
    protected override void OnDie()
    {
      base.OnDie();

      if (VelteVioController.Instance != null)
      {
        VelteVioController.Instance.InboxController.OnMessageRemoved -= this.OnMessageDeleted;
        VelteVioController.Instance.InboxController.OnNewMessages -= this.OnNewMessages;
      }
    }

    /// <summary>
    /// On popup outro action.
    /// </summary>
    public override void OutroTween()
    {
      // Handlers are detached before closing, so an inbox change during the outro cannot rebuild
      // the bars that are being cleared. OnDie removes them again, which does nothing then.
      if (VelteVioController.Instance != null)
      {
        VelteVioController.Instance.InboxController.OnMessageRemoved -= this.OnMessageDeleted;
        VelteVioController.Instance.InboxController.OnNewMessages -= this.OnNewMessages;
      }

      // This also empties pendingMessages, so OnUpdate spawns nothing while the popup scales away.
      ClearSpawnedMessages();

      var scale = new NodeActionScaleTo(0.3f, 0.0f);
      scale.Interpolator = new Interpolator.ElasticIn(1.0f);

      var callback = new NodeActionInvoke(() => {
        OnPreDestroy.Map<OnPopupDelegate>((act) => { act.Invoke(this); });
      });

      var destroy = new NodeActionInvoke(() => {
        Utils.Destroy(this.gameObject);
      });

      // OnPreDestroy always runs before the GameObject is destroyed, on both paths.
      var outroSequence = new NodeActionSequence(scale, callback,  destroy);
      // If the sequence could not be started, the callback and destroy run at once so the popup is
      // never left alive and invisible.
      if (!RunAction(outroSequence))
      {
        OnPreDestroy.Map<OnPopupDelegate>((act) => { act.Invoke(this); });
        Utils.Destroy(this.gameObject);
      }
    }
    #endregion

    /// <summary>
    /// Clears the spawned messages.
    /// </summary>
    private void ClearSpawnedMessages()
    {
      // The loop runs backwards so RemoveAt never shifts an entry that has not been visited yet.
      for(int i = messageList.Count - 1; i >= 0; i--)
      {
        var go = messageList[i];
        messageList.RemoveAt(i);
        Utils.Destroy(go);
      }

      pendingMessages.Clear();
    }

    #region Event Handlers
    /// <summary>
    /// Event handler for new message inserted to the queue. Triggered by the inbox controller.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="count">Count.</param>
    private void OnNewMessages(int index, int count)
    {
      // The index and count are ignored. Any change rebuilds the whole list from the controller.
      UpdateMessages();
    }

    /// <summary>
    /// Event handler called when a message gets viewed. Triggered by our par content object.
    /// </summary>
    /// <param name="msgBar">Message bar.</param>
    private void OnMessageViewed(WidgetMessageBar msgBar)
    {
      // Viewing a message changes only the counters, so the bars are not rebuilt.
      UpdateMessageCount();
    }

    /// <summary>
    /// Event handler called when a message was processed. Triggered by our par content object.
    /// </summary>
    /// <param name="msgBar">Message bar.</param>
    private void OnMessageProcessed(WidgetMessageBar msgBar)
    {
      // A processed message can change the list, so the bars are rebuilt in full.
      UpdateMessages();
    }

    /// <summary>
    /// Event handler called when a message gets deleted.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="message">Message.</param>
    private void OnMessageDeleted(int index, InboxController.InboxMessage message)
    {
      UpdateMessages();
    }
    #endregion

    #region Private Interface
    /// <summary>
    /// Called before game starts.
    /// </summary>
    public override void PreInit()
    {
      base.PreInit();

      UpdateMessages();
    }

    /// <summary>
    /// Unity on update callback.
    /// </summary>
    protected override void OnUpdate()
    {
      base.OnUpdate();

      // While input checks fail, spawning pauses for this frame. Loading can still finish in
      // OnLateUpdate.
      if (!CheckInputs())
      {
        return;
      }

      if (IsLoading)
      {
        // At most SPAWN_RATE entries are taken from the end of pendingMessages each frame. Because
        // the list was reversed, bars appear in the controller's order. For example, [A,B,C] is
        // stored as [C,B,A], so A spawns first, then B, then C. Null entries are dropped without
        // creating a bar.
        if (pendingMessages.Count > 0)
        {
          // Spawn more messages.
          for(int i = Mathf.Max(0, pendingMessages.Count - SPAWN_RATE), n = pendingMessages.Count - 1; n >= i; n--)
          {
            // Spawn a message!
            if (pendingMessages[n] != null)
            {
              var msgBarGO = InstantiateObject(WidgetMessageBar, scrollHolder.transform, Vector3.zero);
              // The name uses the count before the add, so bars are numbered from 0 in spawn
              // order.
              msgBarGO.name = "WidgetMessageBar" + messageList.Count;
              var msgBar = msgBarGO.GetComponent<WidgetMessageBar>();
              if (msgBar != null)
              {
                msgBar.OnMessageViewed = this.OnMessageViewed;
                msgBar.SetMessage(this.pendingMessages[n]);
              }

              // The object is tracked even without a WidgetMessageBar component, so
              // ClearSpawnedMessages still destroys it.
              messageList.Add(msgBarGO);
            }

            pendingMessages.RemoveAt(n);
          }

          // The grid is laid out once per frame, after that frame's batch.
          scrollHolder.GetComponent<GridLayout>().Layout();
        }
      }
    }

    /// <summary>
    /// Called at the end of the update cycle.
    /// </summary>
    protected override void OnLateUpdate()
    {
      base.OnLateUpdate();

      if (IsLoading)
      {
        // An empty queue ends loading. This also covers an inbox with no messages, which finishes
        // on the first late update.
        if (pendingMessages.Count == 0)
        {
          // All done spawning.
          OnMessagesSpawned();
        }
      }
    }

    /// <summary>
    /// Updates the messages.
    /// </summary>
    private void UpdateMessages()
    {
      // IsLoading is set before clearing, so OnLateUpdate finishes the load only after this
      // rebuild's queue has drained.
      IsLoading = true;

      // Clear first.
      ClearSpawnedMessages();

      // A null or empty controller list leaves the queue empty, and loading then ends straight
      // away.
      if (VelteVioController.Instance.InboxController.MessageList != null &&
          VelteVioController.Instance.InboxController.MessageList.Count > 0)
      {
        pendingMessages.AddRange(VelteVioController.Instance.InboxController.MessageList);
        // The list is reversed so that spawning from the end keeps the controller's order.
        pendingMessages.Reverse();
      }

      labelInformation.text = Locales.GetInstance().Get("PopupInbox.Loading");
      labelInformation.SetActive(true);
      spriteLoadingSprinner.SetActive(true);
      spriteLoadingSprinner.Play();

      UpdateMessageCount();
    }

    /// <summary>
    /// Update the messages count label.
    /// </summary>
    private void UpdateMessageCount()
    {
      // This uses Unity's object truth test, which is also false for a destroyed label.
      if (lableMessages)
      {
        // Shown as unread over total, for example "3 / 10".
        lableMessages.text = string.Format("{0} / {1}", VelteVioController.Instance.InboxController.UnreadCount, VelteVioController.Instance.InboxController.Count);
      }

      if (buttonDeleteAll != null)
      {
        // Delete all is disabled while the inbox is empty.
        buttonDeleteAll.Enable(VelteVioController.Instance.InboxController.Count > 0);
      }
    }

    /// <summary>
    /// Called after all messages were spawned.
    /// </summary>
    private void OnMessagesSpawned()
    {
      var count = VelteVioController.Instance.InboxController.Count;

      // The information label stays visible only to show the empty-inbox text.
      labelInformation.SetActive(count == 0);
      spriteLoadingSprinner.SetActive(false);
      spriteLoadingSprinner.Stop();

      if (count == 0)
      {
        labelInformation.text = Locales.GetInstance().Get("PopupInbox.NoMessages");
      }

      IsLoading = false;
    }

    /// <summary>
    /// Deletes all messages in the inbox.
    /// </summary>
    private void DeleteAll()
    {
      ShowDialog("Delete all messages", "Do you really want to delete all messages? This action can not be undone.", (res) => {
          if (res == PopupGeneric.ResultCode.Ok)
          {
            VelteVioController.Instance.InboxController.RemoveAllMessages();
          }
        }, true, false, "InboxDeleteAll");
    }
    #endregion
  }
}
