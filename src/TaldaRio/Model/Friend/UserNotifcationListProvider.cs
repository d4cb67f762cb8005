namespace TaldaRio.Model.Friend
{
    /// <summary>
    /// Friend requests and blocked users; an entry is found by the id of the other user in it.
    /// </summary>
    public class UserNotifcationListProvider : ListProvider<UserFriendRequest>
    {
        public void RemoveWithId(long id)
        {
            items.RemoveAll(request => (request.User != null && request.User.Id == id) || (request.Friend != null && request.Friend.Id == id));
        }
    }
}
