// Stand-in for the SmartFoxServer 2X client API: Room/SFSRoom, as the server describes them on the wire
// ({id:INT, name:UTF_STRING, groupId:UTF_STRING, isGame:BOOL, maxUsers:INT, vars:SFS_OBJECT, users:SFS_ARRAY of users}).
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public interface Room
    {
        int Id { get; }
        string Name { get; }
        string GroupId { get; }
        bool IsGame { get; }
        int MaxUsers { get; }
        int UserCount { get; }
        List<User> UserList { get; }
        User GetUserById(int id);
        RoomVariable GetVariable(string name);
        List<RoomVariable> GetVariables();
        bool ContainsVariable(string name);
    }

    public class SFSRoom : Room
    {
        private readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();
        private readonly List<User> users = new List<User>();

        public SFSRoom(int id, string name, string groupId, bool isGame, int maxUsers)
        {
            Id = id;
            Name = name;
            GroupId = groupId;
            IsGame = isGame;
            MaxUsers = maxUsers;
        }

        public int Id { get; }
        public string Name { get; }
        public string GroupId { get; }
        public bool IsGame { get; }
        public int MaxUsers { get; }
        public int UserCount => users.Count;
        public List<User> UserList => users.ToList();
        public User GetUserById(int id) => users.FirstOrDefault(user => user.Id == id);
        public RoomVariable GetVariable(string name) => variables.TryGetValue(name, out var variable) ? variable : null;
        public List<RoomVariable> GetVariables() => variables.Values.ToList();
        public bool ContainsVariable(string name) => variables.ContainsKey(name);
        public override string ToString() => "[Room: " + Name + ", Id: " + Id + ", GroupId: " + GroupId + "]";

        internal void AddUser(User user)
        {
            RemoveUser(user.Id);
            users.Add(user);
        }

        internal void RemoveUser(int id) => users.RemoveAll(user => user.Id == id);

        // Sets the variables of a wire object, a null value removing one; returns the names changed in wire order.
        internal List<string> SetVariables(ISFSObject vars)
        {
            foreach (var name in vars.GetKeys())
            {
                if (vars.IsNull(name))
                    variables.Remove(name);
                else
                    variables[name] = new SFSRoomVariable(name, vars.GetData(name));
            }
            return vars.GetKeys().ToList();
        }
    }
}
