// Stand-in for the game's servers: the operator's commands, one a line on the server's standard input (Program.cs), each
// sent to every player logged in:
//   adminMessage TEXT     the administrator's message (SmartFox admin message)
//   lobby.window TEXT     a message window in the lobby
//   lobby.changeServer    a move to another server, this same one: the game reconnects and logs in again
using System;
using Sfs2X.Entities.Data;

namespace GameServer
{
    public partial class Server
    {
        public void Operate(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var text = words.Length > 1 ? words[1] : "";
            var parameters = new SFSObject();
            switch (words[0])
            {
                case "adminMessage":
                    break;
                case "lobby.window":
                    parameters.PutUtfString("t", "message");
                    parameters.PutUtfStringArray("x", new[] { text });
                    break;
                case "lobby.changeServer":
                    parameters.PutUtfString("host", "127.0.0.1");
                    parameters.PutInt("port", SocketPort);
                    parameters.PutShort("id", ServerId);
                    break;
                default:
                    Console.WriteLine("GameServer: unknown command {0} (adminMessage TEXT, lobby.window TEXT, lobby.changeServer)", words[0]);
                    return;
            }
            lock (gate)
            {
                foreach (var user in users)
                {
                    if (words[0] == "adminMessage")
                        user.Session.Send(Message("admin", "message", text));
                    else
                        SendExtension(user, words[0], parameters);
                }
                Console.WriteLine("GameServer: {0} sent to the players logged in ({1})", words[0], users.Count);
            }
        }
    }
}
