// Stand-in for the SmartFoxServer 2X client API: User/SFSUser, as the server describes them on the wire
// ({id:INT, name:UTF_STRING, privilegeId:SHORT, vars:SFS_OBJECT}).
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public interface User
    {
        int Id { get; }
        string Name { get; }
        short PrivilegeId { get; }
        bool IsItMe { get; }
        bool IsAdmin();
        UserVariable GetVariable(string name);
        List<UserVariable> GetVariables();
        bool ContainsVariable(string name);
    }

    public class SFSUser : User
    {
        private const short AdminPrivilege = 3;
        private readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();

        public SFSUser(int id, string name, bool isItMe)
        {
            Id = id;
            Name = name;
            IsItMe = isItMe;
        }

        public int Id { get; }
        public string Name { get; }
        public short PrivilegeId { get; internal set; }
        public bool IsItMe { get; }
        public bool IsAdmin() => PrivilegeId == AdminPrivilege;
        public UserVariable GetVariable(string name) => variables.TryGetValue(name, out var variable) ? variable : null;
        public List<UserVariable> GetVariables() => variables.Values.ToList();
        public bool ContainsVariable(string name) => variables.ContainsKey(name);
        public override string ToString() => "[User: " + Name + ", Id: " + Id + "]";

        // Sets the variables of a wire object, a null value removing one; returns the names changed.
        internal List<string> SetVariables(ISFSObject vars)
        {
            foreach (var name in vars.GetKeys())
            {
                if (vars.IsNull(name))
                    variables.Remove(name);
                else
                    variables[name] = new SFSUserVariable(name, vars.GetData(name));
            }
            return vars.GetKeys().ToList();
        }
    }
}
