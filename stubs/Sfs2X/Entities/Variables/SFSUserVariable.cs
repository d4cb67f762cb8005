// Stand-in for the SmartFoxServer 2X client API: user and room variables (read-only here: the server sets them).
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
    public interface UserVariable
    {
        string Name { get; }
        int Type { get; }
        object Value { get; }
        bool IsNull();
        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
        ISFSObject GetSFSObjectValue();
        ISFSArray GetSFSArrayValue();
    }

    public interface RoomVariable : UserVariable
    {
    }

    public class SFSUserVariable : UserVariable
    {
        public SFSUserVariable(string name, SFSDataWrapper wrapper)
        {
            Name = name;
            Type = wrapper.Type;
            Value = wrapper.Data;
        }

        public string Name { get; }
        public int Type { get; }
        public object Value { get; }
        public bool IsNull() => Value == null;
        public bool GetBoolValue() => (bool)Value;
        public int GetIntValue() => (int)Value;
        public double GetDoubleValue() => (double)Value;
        public string GetStringValue() => (string)Value;
        public ISFSObject GetSFSObjectValue() => (ISFSObject)Value;
        public ISFSArray GetSFSArrayValue() => (ISFSArray)Value;
        public override string ToString() => "[Var: " + Name + ", Value: " + Value + "]";
    }

    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        public SFSRoomVariable(string name, SFSDataWrapper wrapper) : base(name, wrapper)
        {
        }
    }
}
