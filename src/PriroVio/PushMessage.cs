/*
 * Wraps a push payload as an inbox message whose optional "action" field is a campaign command.
 * ActionType is set from the payload, and Execute runs the command with its "content" only while a
 * scene is loaded and the player is not traveling. In any other state it reports Pending, so
 * Execute can be called again later. Unlike gifts, the whole raw payload is kept and is saved to
 * disk.
 */
using System.Collections;
using TaldaRio;

namespace PriroVio
{
    /// <summary>
    /// A push notification: shown in the inbox and, when it carries an action, run as a campaign command once the game is ready.
    /// </summary>
    public class PushMessage : PSPayLoad, InboxController.IInboxMessageData
    {
        public enum PushActionType
        {
            UnknownAction,
            Command
        }

        public enum PushActionResult
        {
            Pending,
            Executed,
            Failed
        }

        public PushActionType ActionType { get; private set; }

        public PushMessage(Hashtable data) : base(data)
        {
        }

        public PushMessage(string json) : base(json)
        {
        }

        protected override void SerializePayload()
        {
            // A missing or empty action means there is nothing to run; any other text counts as a
            // command.
            ActionType = string.IsNullOrEmpty(GetString("action", null)) ? PushActionType.UnknownAction : PushActionType.Command;
        }

        public PushActionResult Execute()
        {
            if (ActionType == PushActionType.UnknownAction)
            {
                return PushActionResult.Failed;
            }

            // Pending is not a failure: the same message can run later, once a scene is loaded and
            // travel has ended.
            if (Traveler.IsTraveling || GameController.GetCurrentScene() == null)
            {
                return PushActionResult.Pending;
            }

            // Missing content becomes an empty table, and the raw payload is passed along as well.
            CampaignCommandProcessor.ProcessCommand(GetString("action", null), GetHash("content", new Hashtable()), rawData);
            return PushActionResult.Executed;
        }

        public void Init(InboxController.InboxMessage message)
        {
        }

        public string GetMessage()
        {
            return GetString("message", string.Empty);
        }

        public string GetTitle()
        {
            return GetString("title", string.Empty);
        }

        public bool ProcessOnNotifation()
        {
            return ActionType != PushActionType.UnknownAction;
        }

        public InboxController.MessageType GetMessageType()
        {
            return InboxController.MessageType.Push;
        }

        public string GetId()
        {
            // A payload without an id gives just PUSH:, and IsValid rejects such a message.
            return string.Format("PUSH:{0}", GetString("id", string.Empty));
        }

        /// <summary>
        /// "expires" is a unix time in milliseconds, 0 for never.
        /// </summary>
        public bool Expired()
        {
            long expires = GetLong("expires", 0);
            return expires > 0 && expires < TimeUtils.CurrentTimeMillis();
        }

        public void OnNotify()
        {
        }

        public void OnDelete()
        {
        }

        public bool CanBeDeleted()
        {
            return true;
        }

        public bool ViewMessage()
        {
            return true;
        }

        public bool ProcessMessage()
        {
            // Pending and Failed both report false, so a command that is waiting reads as not
            // processed.
            return Execute() == PushActionResult.Executed;
        }

        public bool CanBeProcessed()
        {
            return true;
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(GetString("id", null)) && !string.IsNullOrEmpty(GetMessage());
        }

        public bool IsPersistent()
        {
            return true;
        }

        public Hashtable ToHash()
        {
            // Returns the full raw payload with every field, not only the id.
            return rawData;
        }

        public bool ShouldSerializeToDisk()
        {
            return true;
        }
    }
}
