/*
 * The listener binds to the loopback address, so only tools on the device itself can reach it.
 * Init starts it and a chain of asynchronous accepts; each accepted socket becomes a
 * NetSocketAdmin that reads on its own thread. The clients list is used by the accept callback and
 * by Close, so each use takes its lock. Close expects Init to have created the listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using XUPorterJSON;

namespace TaldaRio {
    /// <summary>
    /// Debug admin server on the device (127.0.0.1:PORT). Remote tools connect and send admin commands, one JSON object a
    /// line: {"id":int,"type":GameClient.AdminCommandType,"data":{...}}. GameClient runs them on its update and answers
    /// through the command's NetSocketAdmin.
    /// </summary>
    public class NetAdminServer {
        /// <summary>
        /// The port is fixed, so a second server on the same device fails in Init with a
        /// SocketException, which is logged, and IsListening stays false.
        /// </summary>
        public const int PORT = 9940;

        private readonly string name;
        private readonly List<NetSocketAdmin> clients = new List<NetSocketAdmin> ();
        private TcpListener listener;

        public bool IsListening { get; private set; }

        /// <summary>
        /// Whether the remote log is on (GameClient.EnableRemoteLog, the admin command ToggleRemoteLogging).
        /// </summary>
        public bool EnableRemoteLog { get; set; }

        public NetAdminServer (string name) {
            this.name = name;
        }

        public void Init () {
            try {
                listener = new TcpListener (IPAddress.Loopback, PORT);
                listener.Start ();
                IsListening = true;
                PSLog.L (CommonLogCategories.Admin).Invoke (PSLog.Format ("{0} listening on port {1}", name, PORT));
                // Starts the accept chain; each completed accept arms the next one.
                AcceptNext ();
            } catch (SocketException e) {
                PSLog.E (CommonLogCategories.Admin).Invoke (PSLog.Format ("{0} could not listen: {1}", name, e.Message));
            }
        }

        public void Close () {
            IsListening = false;
            // Stopping the listener makes the pending accept's callback throw, which ends the
            // chain.
            listener.Stop ();
            lock (clients) {
                foreach (var client in clients) {
                    client.Close ();
                }
                clients.Clear ();
            }
        }

        private void AcceptNext () {
            // The callback runs on a thread-pool thread, not on Unity's main thread.
            listener.BeginAcceptTcpClient (result => {
                try {
                    var client = new NetSocketAdmin (listener.EndAcceptTcpClient (result));
                    lock (clients) {
                        clients.Add (client);
                    }
                    // The next accept is armed only after a success; a thrown exception leaves no
                    // accept pending.
                    AcceptNext ();
                } catch (ObjectDisposedException) {
                    // closed
                } catch (SocketException) {
                    // closed
                }
            }, null);
        }

        public enum AdminServerMessageType {
            AdminResponse
        }

        public class NetAdminMessage {
            public readonly int Id;
            public readonly AdminServerMessageType Type;
            public readonly Hashtable Payload;

            public NetAdminMessage (int id, AdminServerMessageType type, Hashtable payload) {
                Id = id;
                Type = type;
                Payload = payload;
            }

            public string ToJson () {
                // Type is written as its int value, 0 for AdminResponse.
                return new Hashtable { { "id", Id }, { "type", (int)Type }, { "payload", Payload } }.toJson ();
            }
        }
    }
}
