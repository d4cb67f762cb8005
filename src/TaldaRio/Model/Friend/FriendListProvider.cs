/*
 * Friend list that can drop every entry whose friend has a given id.
 */
namespace TaldaRio.Model.Friend
{
    public class FriendListProvider : ListProvider<FriendExtract>
    {
        public void RemoveWithId(long id)
        {
            items.RemoveAll(friend => friend.Relationship.Friend.Id == id);
        }
    }
}
