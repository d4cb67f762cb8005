using System.Collections.Generic;

namespace TaldaRio
{
    /// <summary>
    /// The server's store.inventory reply: the items the player owns, with the request id ("c") it answers.
    /// </summary>
    public class Inventory : SFSObjectWrapper<Inventory>
    {
        public Inventory(object obj) : base(obj) { }

        public int? RequestId { get { return GetInt("c"); } }

        public List<InventoryItem> Items { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Items = InventoryItem.CreateFromArray(GetCollection("items", null));
        }
    }
}
