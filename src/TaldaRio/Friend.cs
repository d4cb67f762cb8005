using Sfs2X.Entities.Data;
using TaldaRio.Model.Friend;

namespace TaldaRio
{
    /// <summary>
    /// A friend in the lobby list: who they are, where they play and their ranking points.
    /// </summary>
    public class Friend
    {
        public long TalsavikId { get; private set; }
        public string Nickname { get; private set; }
        public string Realname { get; private set; }
        public int Level { get; private set; }
        public bool Online { get; set; }
        public short Server { get; private set; }

        /// <summary>
        /// The room the friend is in, if any; "g" tells whether it is a game room.
        /// </summary>
        public ISFSObject Room { get; private set; }

        public long PlatformId { get; private set; }
        public long WeekPoints { get; private set; }
        public long TotalPoints { get; private set; }

        /// <summary>
        /// A user row: 0 id, 1 nickname, 4 online, 8 level; friend rows go on with
        /// 9 real name, 10 server, 11 room, 12 platform (Facebook) id, 13 week points, 14 total points.
        /// </summary>
        public Friend(ISFSArray row)
        {
            TalsavikId = row.GetLong(0);
            Nickname = row.GetUtfString(1);
            Online = row.GetBool(4);
            Level = row.GetInt(8);
            Server = -1;
            if (row.Size() > 14)
            {
                Realname = row.GetUtfString(9);
                Server = row.GetShort(10);
                Room = row.IsNull(11) ? null : row.GetSFSObject(11);
                PlatformId = row.GetLong(12);
                WeekPoints = row.GetLong(13);
                TotalPoints = row.GetLong(14);
            }
        }

        public Friend(FriendExtract friend)
        {
            TalsavikId = friend.Relationship.Friend.Id;
            Nickname = friend.Relationship.Friend.Nickname;
            Realname = friend.Relationship.Friend.RealName;
            Online = friend.Server != null;
            Server = friend.Server != null ? friend.Server.Id : (short)-1;
        }

        public string GetDisplayName()
        {
            // Facebook friends are shown by their real name
            string name = PlatformId > 0 && !string.IsNullOrEmpty(Realname) ? Realname : Nickname;

            return !string.IsNullOrEmpty(name) ? name : FriendListManager.PLACEHOLDER_NAME;
        }
    }
}
