/*
 * Wraps one owned entry of an inventory reply. Each UpdateObject, after the base refresh, rebuilds
 * Item from the nested "item" object through SFSObjectWrapper<Item>.CreateOrNull.
 */
namespace TaldaRio
{
    /// <summary>
    /// An owned item of the Inventory.
    /// </summary>
    public class InventoryItem : SFSObjectWrapper<InventoryItem>
    {
        public InventoryItem(object obj) : base(obj) { }

        public Item Item { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Item = SFSObjectWrapper<Item>.CreateOrNull(GetObject("item"));
        }
    }
}
