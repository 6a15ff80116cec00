/*
 * Runs a Fleck WebSocket server on GlobalStatic.socketPort and keeps each open connection in
 * clients, mapped to its connection Id as text. IsRunning guards Start and Stop against being run
 * twice. The clients dictionary is the shared state: the Fleck callbacks add and remove entries on
 * the server's threads, while Start, Stop and SendToAll read or clear it, all under lock(clients).
 * MySerialCore calls SendToAll to push each serial reading to every connected client, and the
 * three events let other code observe connects, disconnects and incoming messages by client Id.
 */
using Fleck;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace WeightScale
{
    public class WebSocketServerManager
    {
        /// <summary>
        /// Keys are the open connections and values their ConnectionInfo.Id strings; every access
        /// here locks on this dictionary itself, so other code that touches it needs the same lock.
        /// </summary>
        public Dictionary<IWebSocketConnection, string> clients;
        public WebSocketServer server;
        public event Action<string> OnClientConnected;
        public event Action<string> OnClientDisconnected;
        public event Action<string, string> OnMessageReceived;

        /// <summary>
        /// Set true once server.Start returns and false after Stop or a failure; because of this
        /// flag, a repeated Start or Stop returns at once.
        /// </summary>
        public bool IsRunning = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebSocketServerManager()
        {
            clients = new Dictionary<IWebSocketConnection, string>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            try
            {
                // A running server is left as it is; otherwise leftover clients and the old
                // server are closed first.
                if (IsRunning)
                {
                    return;
                }

                try
                {
                    lock (clients)
                    {
                        foreach (var client in clients.Keys.ToList())
                        {
                            client.Close();
                        }

                        clients.Clear();
                    }

                    if (server != null)
                    {
                        server.Dispose();
                    }
                }
                catch
                {
                    //ignore
                }

                FleckLog.Level = LogLevel.Info;
                server = new WebSocketServer("ws://0.0.0.0:" + GlobalStatic.socketPort, true);
                // Fleck calls this lambda once for each new connection; it only attaches handlers,
                // and those handlers run later on Fleck's threads.
                server.Start(socket =>
                {
                    try
                    {
                        socket.OnOpen = () =>
                        {
                            try
                            {
                                string clientId = socket.ConnectionInfo.Id.ToString();
                                lock (clients)
                                {
                                    // Uses indexer assignment instead of Add, so a second open for
                                    // the same socket overwrites the entry instead of throwing.
                                    clients[socket] = clientId;
                                }
                                // Events are raised outside the lock, so a slow subscriber does
                                // not hold up other connections that are updating the dictionary.
                                OnClientConnected?.Invoke(clientId);
                            }
                            catch
                            {
                                //ignored
                            }
                        };

                        socket.OnClose = () =>
                        {
                            try
                            {
                                string clientId = socket.ConnectionInfo.Id.ToString();
                                lock (clients)
                                {
                                    // Remove on a key that is not present does nothing, so a close
                                    // that arrives after Stop or Start has cleared the dictionary
                                    // is harmless.
                                    clients.Remove(socket);
                                }
                                OnClientDisconnected?.Invoke(clientId);
                            }
                            catch
                            {
                                //ignored
                            }
                        };

                        socket.OnMessage = message =>
                        {
                            try
                            {
                                string clientId = socket.ConnectionInfo.Id.ToString();
                                OnMessageReceived?.Invoke(clientId, message);
                            }
                            catch
                            {
                                //ignored
                            }
                        };
                    }
                    catch
                    {
                        IsRunning = false;
                    }
                });
                // IsRunning is set only when server.Start returns without throwing; if it throws,
                // for example because the port is already in use, the catch shows the error and
                // sets IsRunning false.
                IsRunning = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                IsRunning = false;
            }
        }

        /// <summary>
        /// Closes every known client under the lock, clears the dictionary, and only then disposes
        /// the server.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            try
            {
                if (!IsRunning)
                {
                    return;
                }

                lock (clients)
                {
                    foreach (var client in clients.Keys.ToList())
                    {
                        client.Close();
                    }

                    clients.Clear();
                }

                server.Dispose();
                IsRunning = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                IsRunning = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendToAll(string message)
        {
            try
            {
                // The key list is copied under the lock first, so connects and disconnects, which
                // take the same lock on the server's threads, do not change what is being
                // enumerated.
                List<IWebSocketConnection> targets;
                lock (clients)
                {
                    targets = clients.Keys.ToList();
                }
                // Sends run in parallel on thread-pool threads, and Parallel.ForEach returns only
                // after every call has returned; a failing client is caught on its own, so the
                // others still get the message.
                Parallel.ForEach(targets,
                    (client) =>
                    {
                        try
                        {
                            client.Send(message);
                        }
                        catch
                        {
                            // ignore
                        }
                    });
            }
            catch
            {
                // ignore
            }
        }
    }
}
