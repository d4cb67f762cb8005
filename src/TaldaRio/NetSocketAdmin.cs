/*
 * Each connection owns a reader thread that turns incoming JSON lines into GameClient admin
 * commands, and a writer that Send uses, possibly from another thread, to return answers. Close
 * shuts the socket, and the reader loop then ends through one of its caught exceptions.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using XUPorterJSON;

namespace TaldaRio {
    /// <summary>
    /// One remote tool connected to the NetAdminServer: its lines are queued as GameClient admin commands, and the
    /// answers go back to it.
    /// </summary>
    public class NetSocketAdmin {
        private readonly TcpClient client;
        private readonly StreamWriter writer;

        public NetSocketAdmin (TcpClient client) {
            this.client = client;
            // No byte-order mark, and AutoFlush sends each answer line at once.
            writer = new StreamWriter (client.GetStream (), new UTF8Encoding (false)) { AutoFlush = true };
            // A background thread, so an open connection never keeps the process alive.
            new Thread (Read) { IsBackground = true, Name = "NetSocketAdmin" }.Start ();
        }

        public void Send (NetAdminServer.NetAdminMessage message) {
            try {
                // Locked so answers sent from different threads don't interleave within a line.
                lock (writer) {
                    writer.WriteLine (message.ToJson ());
                }
            } catch (Exception e) {
                PSLog.W (CommonLogCategories.Admin).Invoke (PSLog.Format ("Admin answer not sent: {0}", e.Message));
            }
        }

        public void Close () {
            client.Close ();
        }

        private void Read () {
            try {
                var reader = new StreamReader (client.GetStream (), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine ()) != null) {
                    Hashtable hash = MiniJsonExtensions.hashtableFromJson (line);
                    // Lines that aren't a JSON object are skipped rather than ending the
                    // connection.
                    if (hash == null) {
                        continue;
                    }
                    GameClient.AdminCommand command = GameClient.AdminCommand.FromHash (hash, this);
                    // A missing id becomes 0.
                    command.Id = Convert.ToInt32 (hash["id"] ?? 0);
                    GameClient.Instance.SendAdminCommand (command);
                }
            } catch (IOException) {
                // the tool went away
            } catch (ObjectDisposedException) {
                // closed
            }
        }
    }
}
