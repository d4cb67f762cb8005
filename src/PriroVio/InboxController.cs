/*
 * Keeps an in-game inbox of push and gift messages, holds them in memory and saves them as JSON in
 * a file under the app's persistent data folder. Callers queue new messages with AddMessage or
 * AddMessages, from any thread. Each late update moves queued messages that are valid and ready
 * into MessageList, drops duplicate ids, shows a toast and vibration when asked, and raises
 * OnNewMessages. Reads, removals and read-state changes schedule a save five seconds later, so
 * many changes cost one write. Saves go through SaveMessageList, which writes only while
 * flushPending is set. PSPayLoad and PSMessage wrap a JSON payload with typed getters that fall
 * back to defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using XUPorterJSON;
using TaldaRio.UI.UITypes;
using TaldaRio.UI;
using TaldaRio;

namespace PriroVio
{
    public class InboxController : MonoBehaviour, TaldaRio.UI.UITypes.IUpdateHandler
    {

        public delegate void OnNewMessagesDelegate(int index, int count);
        public delegate void OnMessageRemovedDelegate(int index, InboxMessage message);

        /// <summary>
        /// Per-type message behaviour; InboxMessage calls Init with itself right after it builds or
        /// loads the data object, so implementations can reach their owning wrapper.
        /// </summary>
        public interface IInboxMessageData
        {
            void Init(InboxMessage message);
            string GetMessage();
            string GetTitle();
            bool ProcessOnNotifation();
            MessageType GetMessageType();
            string GetId();
            bool Expired();
            void OnNotify();
            void OnDelete();
            bool CanBeDeleted();
            bool ViewMessage();
            bool ProcessMessage();
            bool CanBeProcessed();
            bool IsValid();
            bool IsPersistent();
            Hashtable ToHash();
            bool ShouldSerializeToDisk();
        }

        public enum MessageType
        {
            Push,
            Gift
        }

        /// <summary>
        /// Persisted, ordered list of accepted messages; OnNewMessages and OnMessageRemoved indices
        /// refer to positions in this list.
        /// </summary>
        public List<InboxMessage> MessageList = new List<InboxMessage>();

        public  class InboxMessage
        {
            public IInboxMessageData MessageData;
            public bool ShowNotification;
            public bool AutoProcess;
            /// <summary>
            /// Kept as a field so FromHash can set it without going through the Unread setter,
            /// which would schedule a save during loading.
            /// </summary>
            private bool unread;
            public WidgetMessageBar MsgWidget;
        
            public InboxMessage(IInboxMessageData data)
            {
                MessageData = data;
                MessageData.Init(this);
                unread = true;
            }

            public InboxMessage(string json)
            {
                FromJson(json);
            }

            public InboxMessage(Hashtable hash)
            {
                FromHash(hash);
            }

            /// <summary>
            /// Setting the value refreshes any bound widget and schedules a delayed save on the
            /// global inbox controller, so every read-state change reaches disk within the flush
            /// delay.
            /// </summary>
            public bool Unread
            {
                get
                {
                    return unread;
                }
                set
                {
                    unread = value;
                    if (MsgWidget != null)
                    {
                        MsgWidget.UpdateUnread();
                    }
                    VelteVioController.Instance.InboxController.FlushMessages();
                }
            }

            public bool FromJson(string json)
            {
                return FromHash(json.hashtableFromJson());
            }

            /// <summary>
            /// Builds the data object from the "type" name and the nested "data" table. For
            /// example, {"type":"Gift","data":{...},"unread":""} yields a GiftMessage marked
            /// unread. Parse errors are logged and give false, as does a null hash, so a failed
            /// message leaves MessageData null and the loader skips it.
            /// </summary>
            public bool FromHash(Hashtable hash)
            {
                if (hash != null)
                {
                    try
                    {
                        MessageType type = Utils.EnumFromString<MessageType>(hash["type"].ToString());
                        switch (type)
                        {
                            case MessageType.Push:
                                MessageData = new PushMessage(hash["data"] as Hashtable);
                                break;
                            case MessageType.Gift:
                                MessageData = new GiftMessage(hash["data"] as Hashtable);
                                break;
                            default:
                                break;
                        }
                        // Unread state is stored as the presence of the key alone; its value is
                        // ignored.
                        unread = hash.Contains("unread");
                        if (MessageData != null)
                        {
                            MessageData.Init(this);
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        PSLog.E(VelteVioLogCategories.Inbox, true).Invoke(PSLog.Format("Failed to load msg from json: {0}", e));

                    }
                }
                return false;
            }

            /// <summary>
            /// Mirror of FromHash: writes the type name, the data's own hash and an "unread" key
            /// only while the message is unread.
            /// </summary>
            public Hashtable ToHash()
            {
                Hashtable hash = new Hashtable();

                hash.Add("type", MessageData.GetMessageType().ToString());

                hash.Add("data", MessageData.ToHash());
                if (Unread)
                {
                    hash.Add("unread", string.Empty);
                }
                return hash;
            }

            /// <summary>
            /// The message is marked read and the badge count refreshed only when the data reports
            /// that viewing succeeded.
            /// </summary>
            public void ViewMessage()
            {
                if (MessageData.ViewMessage())
                {
                    Unread = false;
                    VelteVioController.Instance.InboxController.UpdateUnreadCount();
                }
            }

            public void ProcessMessage()
            {
                MessageData.ProcessMessage();
            }

            /// <summary>
            /// Returns this so the setters can be chained while building a message before
            /// AddMessage.
            /// </summary>
            public InboxMessage SetShowNotification(bool show)
            {
                ShowNotification = show;
                return this;
            }

            public InboxMessage SetAutoProcess(bool autoProcess)
            {
                AutoProcess = autoProcess;
                return this;
            }
        }

        public event InboxController.OnNewMessagesDelegate OnNewMessages;
        public event InboxController.OnMessageRemovedDelegate OnMessageRemoved;

        public int UnreadCount { get; private set;}

        public int Count { get { return MessageList.Count; } }

        /// <summary>
        /// Set while a delayed save is scheduled; SaveMessageList writes only while it is true and
        /// clears it first.
        /// </summary>
        private bool flushPending = false;
        /// <summary>
        /// When set, the next save empties MessageList after writing. It stays set until a later
        /// FlushMessages starts a new schedule with clearMessages false.
        /// </summary>
        private bool clearMemCache = false;

        /// <summary>
        /// Queue filled by AddMessage and AddMessages and drained in HandleLateUpdate; it is locked
        /// on itself so producers need not hold lockObj.
        /// </summary>
        List<InboxMessage> pendingMessageList = new List<InboxMessage>();
        /// <summary>
        /// Every id ever accepted, used to reject duplicates; removing messages does not take ids
        /// out of it, so a removed id sent again is still dropped.
        /// </summary>
        List<string> messageIdLog = new List<string>();

        private string GetInboxBasePath()
        {
            return Application.persistentDataPath; ;
        }

        /// <summary>
        /// Schedules Inbox to persist messages. Messages are flushed after a short delay.
        /// Set the clearMessages flag to have Inbox clear the in memory message cache once the inbox is being 
        /// saved. (Use when you no longer need messages, i.e. inbox popup being hidden)
        /// </summary>
        /// <param name="clearMessages"></param>
        public void FlushMessages(bool clearMessages = false)
        {
            // Scheduling a save so that we are not performing multiples saves if
            // many messages are being flushed before an update loop.
            if (!flushPending)
            {
                flushPending = true;
                clearMemCache = clearMessages;
                // Only the first request in a burst schedules the save; later calls only widen
                // clearMemCache, so a call with clearMessages true still empties the cache after
                // the pending write.
                Invoke("SaveMessageList", 5f);
            }
            else if (clearMessages)
            {
                clearMemCache = true;
            }
        }

        private UnityEngine.Object lockObj = new UnityEngine.Object();

        /// <summary>
        /// Reads inbox.json and keeps it only if its stored version equals the current game
        /// version. Expired, unparsable and duplicate-id entries are dropped. A version mismatch, a
        /// null parse or any exception, including a missing "messages" table, empties the list and
        /// forces an immediate save, so a fresh file with the current version replaces the old one.
        /// A missing file leaves the list empty and writes nothing.
        /// </summary>
        private void LoadMessageList()
        {
            lock (lockObj)
            {
                bool clearInboxCache = false;
                try
                {
                    // Load the message list from disk
                    string inboxFilePath = Utils.CombinePaths(GetInboxBasePath(), "inbox.json");
                    if (File.Exists(inboxFilePath))
                    {
                        using (StreamReader reader = File.OpenText(inboxFilePath))
                        {
                            string json = reader.ReadToEnd();
                            Hashtable hash = json.hashtableFromJson();
                            if (hash != null)
                            {
                                if (hash.ContainsKey("version") && Convert.ToInt32(hash["version"]) == PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion)
                                {
                                    Hashtable messages = hash["messages"] as Hashtable;

                                    MessageList.Clear();
                                    // Keys were the list indices at save time and come back from
                                    // JSON as strings, so they are converted to int to restore the
                                    // order; gaps left by unsaved messages are harmless.
                                    foreach (DictionaryEntry entry in messages.Cast<DictionaryEntry>().OrderBy(saved => Convert.ToInt32(saved.Key)))
                                    {
                                        InboxMessage message = new InboxMessage(entry.Value as Hashtable);

                                        if (message != null && message.MessageData != null && !message.MessageData.Expired())
                                        {
                                            string messageId = message.MessageData.GetId();
                                            if (!IsDupliactedMessage(messageId))
                                            {
                                                messageIdLog.Add(messageId);
                                                MessageList.Add(message);
                                            }
                                            
                                        }
                                    }

                                    UpdateUnreadCountNoLock();
                                }
                                else
                                {
                                    // Cache needs to be cleared.
                                    PSLog.L(VelteVioLogCategories.Inbox, true).Invoke(PSLog.Format("Inbox Cache cleared due to version change: {0} -> {1}",
                                        hash["version"], PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GameVersion));
                                    clearInboxCache = true;
                                }

                            }
                            else
                            {
                                PSLog.L(VelteVioLogCategories.Inbox, true).Invoke(PSLog.Format("Inbox Cache not found or invalid, initializing."));
                                clearInboxCache = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    PSLog.E(VelteVioLogCategories.Inbox, true).Invoke(PSLog.Format("Failed to load Inbox. Resetting to default.\n{0}", e.ToString()));
                    clearInboxCache = true;
                }
                if (clearInboxCache)
                {
                    MessageList.Clear();
                    flushPending = true;
                }
            }

            // Runs after the lock is released; SaveMessageList takes the same lock itself.
            if (flushPending)
            {
                SaveMessageList();
            }


        }

        /// <summary>
        /// Writes every message whose data asks to be saved, keyed by its current index, along with
        /// the current game version, which LoadMessageList checks. For example, if the list holds
        /// A, B and C and B is not saved, the keys are 0 and 2. Write errors are logged and the
        /// pending flag stays cleared, so the next FlushMessages retries.
        /// </summary>
        private void SaveMessageList()
        {
            lock (lockObj)
            {

                if (flushPending)
                {
                    flushPending = false;
                    try
                    {
                        // Save the message list to disk
                        string inboxFilePath = Utils.CombinePaths(GetInboxBasePath(), "inbox.json");
                        using (StreamWriter writer = new StreamWriter(inboxFilePath, false))
                        {
                            Hashtable root = new Hashtable();
                            Hashtable messages = new Hashtable();
                            if (MessageList != null && MessageList.Count > 0)
                            {
                                for (int i = 0; i < MessageList.Count; i++)
                                {
                                    var message = MessageList[i];
                                    if (message != null && message.MessageData != null && message.MessageData.ShouldSerializeToDisk())
                                    {
                                        messages.Add(i, message.ToHash());
                                    }
                                }

                            }
                            root.Add("messages", messages);
                            root.Add("version", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion);
                            writer.WriteLine(root.toJson());
                        }
                    }
                    catch (Exception e)
                    {
                        PSLog.F(VelteVioLogCategories.Inbox, true, e).Invoke(PSLog.Format("Failed to save inbox cache. Try again later.\n{0}", e.ToString()));
                    }
                    if (clearMemCache)
                    {
                        MessageList.Clear();
                    }

                }
            }
        }

        /// <summary>
        /// Loading runs before update registration, so the first late update already sees the saved
        /// messages and their ids in messageIdLog.
        /// </summary>
        void Awake()
        {
            LoadMessageList();
            GameController.RegisterUpdateCallback(this, true, false);
        }

        void OnDestroy()
        {
            // Writes now instead of waiting for the scheduled Invoke; nothing is written when no
            // save is pending.
            SaveMessageList();
            GameController.UnregisterUpdateCallback(this);
        }

        /// <summary>
        /// Clears all messages and persists changes.
        /// </summary>
        public void RemoveAllMessages()
        {
            lock (lockObj)
            {
                MessageList.Clear();
                pendingMessageList.Clear();

                FlushMessages(false);
                UpdateUnreadCountNoLock();
                if (OnMessageRemoved != null)
                {
                    // An index of -1 with a null message tells listeners that every message was
                    // removed at once.
                    OnMessageRemoved(-1, null);
                }
            }
        }

        /// <summary>
        /// Removes a specific message.
        /// </summary>
        /// <param name="messageId"></param>
        public bool RemoveMessage(string messageId)
        {
            lock (lockObj)
            {

                for (int i = pendingMessageList.Count - 1; i >= 0; --i)
                {
                    var message = pendingMessageList[i];
                    if (message.MessageData.GetId().Equals(messageId, StringComparison.OrdinalIgnoreCase))
                    {
                        pendingMessageList.RemoveAt(i);
                        break;
                    }
                }
                for (int i = MessageList.Count - 1; i >= 0; --i)
                {
                    var message = MessageList[i];
                    if (message.MessageData.GetId().Equals(messageId, StringComparison.OrdinalIgnoreCase))
                    {
                        MessageList.RemoveAt(i);
                        FlushMessages();
                        UpdateUnreadCountNoLock();

                        if (OnMessageRemoved != null)
                        {
                            OnMessageRemoved(i, message);
                        }
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns whether the inbox already contains and has processed the given message. (Note: Assumes message is serialized to the inbox)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsDupliactedMessage(string id)
        {
            return messageIdLog.Contains(id);
        }

        #region UpdateHandlers
        public void HandleUpdate()
        {
            
        }

        public void HandleLateUpdate()
        {
            // Locks the queue so AddMessage calls from other threads cannot change it while
            // ProcessPendingMessages walks it.
            lock (pendingMessageList)
            {
                if (pendingMessageList.Count > 0)
                {
                    ProcessPendingMessages();
                }
            }
        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }
        #endregion
        

        /// <summary>
        /// Walks the queue from the end. Invalid messages are dropped. Messages that cannot be
        /// processed yet stay queued for a later frame. Each ready message is removed from the
        /// queue, even when it is a duplicate. Because of the backward walk, queued A then B are
        /// appended as B then A.
        /// </summary>
        private void ProcessPendingMessages()
        {
            lock (lockObj)
            {

                int beginIndex = MessageList.Count;
                int startingSize = MessageList.Count;
                for (int i = pendingMessageList.Count - 1; i >= 0; --i)
                {
                    InboxMessage message = pendingMessageList[i];
                    if (!message.MessageData.IsValid())
                    {
                        pendingMessageList.RemoveAt(i);
                        continue;
                    }
                    if (message.MessageData.CanBeProcessed())
                    {
                        string messageId = message.MessageData.GetId();
                        if (!IsDupliactedMessage(messageId))
                        {
                            messageIdLog.Add(messageId);
                            // Non-persistent messages still notify and auto-process but never
                            // enter MessageList, so they add no count and trigger no save or
                            // event.
                            if (message.MessageData.IsPersistent())
                            {
                                MessageList.Add(message);
                            }

                            bool showNotifications = message.ShowNotification;
                            if (showNotifications)
                            {
                                message.MessageData.OnNotify();
                                MessageToastData toastData = new MessageToastData(MessageToastData.MessageType.Info, message.MessageData.GetTitle(), message.MessageData.GetMessage(), 3f,
                                    (w) =>
                                    {
                                        // Tapping the toast processes the message only when its
                                        // data asks for it.
                                        if (message.MessageData.ProcessOnNotifation())
                                        {
                                            message.ProcessMessage();
                                        }
                                    });
                                PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData(toastData);
                                const long mediumPattern = 500;
                                const long pauseBetweenPattern = 500;
                                // Values alternate between the named pulse and pause lengths and
                                // are passed to the vibration controller with -1.
                                long[] pattern = { 0, mediumPattern, pauseBetweenPattern, mediumPattern };
                                VelteVioController.Instance.VibrationController.Vibrate(pattern, -1);
                            }


                            if (message.AutoProcess)
                            {
                                message.ProcessMessage();
                            }
                        }
                        pendingMessageList.RemoveAt(i);
                    }

                }

                // New entries sit at the end, so the event gives the first new index and the
                // number added. For example, 3 existing messages and 2 accepted persistent ones
                // give (3, 2).
                if (startingSize != MessageList.Count)
                {
                    FlushMessages();
                    UpdateUnreadCountNoLock();
                    if (OnNewMessages != null)
                    {
                        OnNewMessages(beginIndex, MessageList.Count - beginIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Only queues the message; acceptance, notifications and events happen on the next late
        /// update while the component is active.
        /// </summary>
        public void AddMessage(InboxMessage message)
        {
            lock (pendingMessageList)
            {
                pendingMessageList.Add(message);
            }
        }

        public void AddMessages(List<InboxMessage> newMessages)
        {
            lock (pendingMessageList)
            {
                pendingMessageList.AddRange(newMessages);
            }
        }

        /// <summary>
        /// The caller must hold lockObj. The count is rebuilt from scratch, then the current scene
        /// refreshes its notification display.
        /// </summary>
        private void UpdateUnreadCountNoLock()
        {
            UnreadCount = 0;
            for (int i = 0; i < MessageList.Count; ++i)
            {
                if (MessageList[i].Unread)
                {
                    ++UnreadCount;
                }
            }
            {
                Scene current = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
                if (current != null)
                {
                    current.UpdateNotifications();
                }
            }
        }

        public void UpdateUnreadCount()
        {
            lock (lockObj)
            {
                UpdateUnreadCountNoLock();
            }
        }


    }

    /// <summary>
    /// Builds the payload through reflection, so T needs a public constructor taking one string;
    /// otherwise CreateInstance throws.
    /// </summary>
    public class PSMessage<T> where T : PSPayLoad  {

        public T PayLoad;
        public PSMessage(string jsonPayLoad)
        {
            PayLoad = Activator.CreateInstance(typeof(T), jsonPayLoad) as T;    
        }

    }

    /// <summary>
    /// Wraps a raw key/value table with typed getters that log and return the given default instead
    /// of throwing.
    /// </summary>
    public abstract class PSPayLoad
    {
        protected Hashtable rawData;
        public PSPayLoad(Hashtable has)
        {
            rawData = has;
            // The virtual call runs before a derived constructor body, so overrides can rely only
            // on rawData.
            SerializePayload();
        }

        public PSPayLoad(string json)
        {
            rawData = json.hashtableFromJson();
            SerializePayload();
        }

        protected virtual void SerializePayload()
        {

        }

        /// <summary>
        /// A missing key returns the default; a null table or a null value throws inside and is
        /// caught, so it also returns the default.
        /// </summary>
        public string GetString(string key, string defaultValue)
        {
            try
            {
                return rawData.ContainsKey(key) ? rawData[key].ToString() : defaultValue;
            }
            catch (Exception e)
            {
                PSLog.E(VelteVioLogCategories.VelteVio, true).Invoke(PSLog.Format("Failed to get payload data for {0} with error {1}", key, e));
                return defaultValue;
            }
        }

        public int GetInt(string key, int defaultValue)
        {
            // The default goes through GetString as text, so one conversion path handles both
            // cases. For example, a missing key with default 5 gives "5" and then 5, while a
            // stored "abc" fails Convert.ToInt32 and returns 5.
            string res = GetString(key, defaultValue.ToString());
            try
            {
                return Convert.ToInt32(res);
            }
            catch (Exception e)
            {
                PSLog.E(VelteVioLogCategories.VelteVio, true).Invoke(PSLog.Format("Failed to get payload data for {0} (value {1}) with error {2}", key, res, e));
                return defaultValue;
            }
        }

        public long GetLong(string key, long defaultValue)
        {
            string res = GetString(key, defaultValue.ToString());
            try
            {
                return Convert.ToInt64(res);
            }
            catch (Exception e)
            {
                PSLog.E(VelteVioLogCategories.VelteVio, true).Invoke(PSLog.Format("Failed to get payload data for {0} (value {1}) with error {2}", key, res, e));
                return defaultValue;
            }
        }

        public bool GetBool(string key, bool defaultValue)
        {
            // Convert.ToBoolean accepts only "true" or "false", ignoring case, so a value such as
            // "1" falls back to the default.
            string res = GetString(key, defaultValue.ToString());
            try
            {
                return Convert.ToBoolean(res);
            }
            catch (Exception e)
            {
                PSLog.E(VelteVioLogCategories.VelteVio, true).Invoke(PSLog.Format("Failed to get payload data for {0} (value {1}) with error {2}", key, res, e));
                return defaultValue;
            }
        }

        public Hashtable GetHash(string key, Hashtable defaultValue)
        {
            // A null default becomes "{}", so a missing key then parses to an empty table instead
            // of null.
            return GetString(key, defaultValue == null ? "{}" : defaultValue.toJson()).hashtableFromJson();
        }



    }



}
