// Stand-in for the SmartFoxServer 2X client API: the requests the game sends, each one wire message
// (an SFSObject whose "c" names the request; see SmartFox.cs for the whole exchange).
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
        ISFSObject Message { get; }
    }

    public abstract class BaseRequest : IRequest
    {
        protected BaseRequest(string name)
        {
            Message = SFSObject.NewInstance();
            Message.PutUtfString("c", name);
        }

        public ISFSObject Message { get; }

        public override string ToString() => GetType().Name + " " + Message.GetDump(false);
    }

    public class LoginRequest : BaseRequest
    {
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters) : base("login")
        {
            Message.PutUtfString("zone", zoneName);
            Message.PutUtfString("user", userName);
            Message.PutUtfString("pass", password);
            Message.PutSFSObject("params", parameters ?? SFSObject.NewInstance());
        }
    }

    public class LogoutRequest : BaseRequest
    {
        public LogoutRequest() : base("logout")
        {
        }
    }

    public class ExtensionRequest : BaseRequest
    {
        /// <summary>
        /// useUDP is ignored here, so every request goes over the one TCP line; the SmartFoxServer
        /// client sends an extension request with useUDP set over its UDP channel.
        /// </summary>
        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room = null, bool useUDP = false) : base("ext")
        {
            Message.PutUtfString("cmd", extCmd);
            Message.PutSFSObject("params", parameters ?? SFSObject.NewInstance());
            Message.PutInt("room", room == null ? -1 : room.Id);
        }
    }

    public class SubscribeRoomGroupRequest : BaseRequest
    {
        public SubscribeRoomGroupRequest(string groupId) : base("subscribe")
        {
            Message.PutUtfString("group", groupId);
        }
    }

    public class UnsubscribeRoomGroupRequest : BaseRequest
    {
        public UnsubscribeRoomGroupRequest(string groupId) : base("unsubscribe")
        {
            Message.PutUtfString("group", groupId);
        }
    }
}
