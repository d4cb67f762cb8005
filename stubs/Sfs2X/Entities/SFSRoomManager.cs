// Stand-in for the SmartFoxServer 2X client API: the client's view of rooms and subscribed room groups.
using System.Collections.Generic;
using System.Linq;

namespace Sfs2X.Entities
{
    public class SFSRoomManager
    {
        private readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        private readonly HashSet<string> groups = new HashSet<string>();

        public bool ContainsGroup(string groupId) => groups.Contains(groupId);
        public Room GetRoomById(int id) => rooms.TryGetValue(id, out var room) ? room : null;

        internal void AddGroup(string groupId) => groups.Add(groupId);
        internal void RemoveGroup(string groupId) => groups.Remove(groupId);
        internal void AddRoom(Room room) => rooms[room.Id] = room;
        internal void RemoveRoom(int id) => rooms.Remove(id);

        internal void Clear()
        {
            rooms.Clear();
            groups.Clear();
        }
    }
}
