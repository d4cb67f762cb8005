/*
 * Exposes a user's id, screen name and profile image from a wrapped data object, using -1 and
 * empty strings as the getter defaults.
 */
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Twitter
{
    public class TwitterUser : SFSObjectWrapper<TwitterUser>
    {
        public TwitterUser(object obj) : base(obj) { }

        public long ID { get { return GetLong("id", -1L); } }

        public string ScreenName { get { return GetString("screenName", string.Empty); } }

        public string DisplayName { get; private set; }

        public string ProfileImageURL { get { return GetString("profileImageURL", string.Empty); } }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // Recomputed on each update, so it follows the latest screen name.
            DisplayName = "@"+ScreenName;
        }
    }
}
