/*
 * Adapts a Gift to the inbox message contract. Title, description and expiry come from the gift,
 * and the other answers are fixed values. Deleting the entry rejects the gift and processing it
 * accepts the gift through a dialog, so each of these inbox actions settles the gift.
 */
using System.Collections;
using TaldaRio;

namespace PriroVio
{
    /// <summary>
    /// The inbox entry of a gift the server holds for the player until it is accepted or rejected.
    /// </summary>
    public class GiftMessage : InboxController.IInboxMessageData
    {
        private readonly Gift gift;

        public GiftMessage(Gift gift)
        {
            this.gift = gift;
        }

        public GiftMessage(Hashtable data) : this(new Gift(data))
        {
        }

        public void Init(InboxController.InboxMessage message)
        {
        }

        public string GetMessage()
        {
            return gift.GetLocalDescription();
        }

        public string GetTitle()
        {
            return gift.GetLocalTitle();
        }

        public bool ProcessOnNotifation()
        {
            return true;
        }

        public InboxController.MessageType GetMessageType()
        {
            return InboxController.MessageType.Gift;
        }

        public string GetId()
        {
            // The GIFT: prefix keeps a gift's id apart from a push message's PUSH: id in the same
            // inbox; gift 12 gives GIFT:12.
            return string.Format("GIFT:{0}", gift.GetId());
        }

        public bool Expired()
        {
            long expirationDate = gift.GetExpirationDate();
            // An expiration of 0 or less means the gift never expires; otherwise it expires once
            // the current time in milliseconds has passed it.
            return expirationDate > 0 && expirationDate < TimeUtils.CurrentTimeMillis();
        }

        public void OnNotify()
        {
        }

        public void OnDelete()
        {
            // Deleting the entry from the inbox also rejects the gift.
            gift.Reject();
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
            gift.AcceptWithDialog();
            return true;
        }

        public bool CanBeProcessed()
        {
            return true;
        }

        public bool IsValid()
        {
            // A negative id or a used gift makes the entry invalid.
            return gift.GetId() >= 0 && !gift.IsUsed;
        }

        public bool IsPersistent()
        {
            return true;
        }

        public Hashtable ToHash()
        {
            Hashtable hash = new Hashtable();
            // Only the id is stored; the description and expiry are not kept.
            hash.Add("id", gift.GetId());
            return hash;
        }

        /// <summary>
        /// Gifts are not kept on disk: the server sends the pending ones again.
        /// </summary>
        public bool ShouldSerializeToDisk()
        {
            return false;
        }
    }
}
