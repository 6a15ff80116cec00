/*
 * Keeps a WebSocket client connected to a local server on the port in
 * GlobalStatic.clientsocketPort and relays what it receives. Start tears down any earlier polling
 * thread and socket, opens a new socket, and launches a background thread running connect, which
 * reopens the socket once a second if it is closed. Each non-blank message is stored in
 * GlobalStatic.readserialdata and forwarded to every client of
 * GlobalStatic.webSocketServerManager. Stop performs the same teardown and then clears client.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WebSocket4Net;

namespace WeightScale
{
    public class ClientWebSocketServerManager
    {
        /// <summary>
        /// This is replaced on every Start and set to null by Stop, so readers must allow for null.
        /// </summary>
        public WebSocket client;
        public System.Threading.Thread autoConnect;

        /// <summary>
        /// Runs on the autoConnect thread and loops until that thread is aborted. The one-second
        /// sleep limits reopen attempts to one per second, and errors from a single attempt are
        /// swallowed so the loop continues.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void connect()
        {
            try
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(1000);

                    try
                    {
                        // The client is read through the global instance rather than this object.
                        // A null client, or one in any state other than Closed, is left alone.
                        if (GlobalStatic.clientwebSocketServerManager.client != null &&
                            GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Closed)
                        {
                            GlobalStatic.clientwebSocketServerManager.client.Open();
                        }
                    }
                    catch { }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // normal stop, ignore
            }
            catch
            {
                // ignore other errors
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            try
            {
                try
                {
                    if (autoConnect != null)
                    {
                        // The old polling thread must stop before client is replaced, otherwise
                        // two threads would poll and reopen sockets.
                        autoConnect.Abort();
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // normal stop, ignore
                }
                catch
                {
                    // ignore other errors
                }

                try
                {
                    // Unhooking first stops the old socket from feeding messages into the handler
                    // while it is closed and disposed.
                    if (client != null)
                        client.MessageReceived -= Client_MessageReceived;
                }
                catch { }

                try
                {
                    if (client != null && client.State == WebSocketState.Open)
                    {
                        client.Close();
                    }
                }
                catch { }

                try
                {
                    if (client != null)
                    {
                        client.Dispose();
                    }
                }
                catch { }

                client = new WebSocket(
                    "ws://localhost:" + GlobalStatic.clientsocketPort,
                    "",
                    null,
                    null,
                    "",
                    ""
                );

                if (client.State == WebSocketState.Open)
                {
                    client.Close();
                }

                // The handler is attached before Open, so messages arriving right after connecting
                // are not missed.
                client.MessageReceived += Client_MessageReceived;
                client.Open();

                try
                {
                    autoConnect = new System.Threading.Thread(connect);
                    // A background thread does not keep the process alive at exit.
                    autoConnect.IsBackground = true;
                    autoConnect.Start();
                }
                catch { }
            }
            catch (Exception ex)
            {
                // An error outside the inner try blocks, such as from the constructor or Open, is
                // shown to the user and skips the remaining steps, so no polling thread starts.
                MessageBox.Show(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Client_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                string message = e.Message;

                // Blank or whitespace-only messages are dropped, so readserialdata keeps the last
                // non-blank value.
                if (string.IsNullOrWhiteSpace(message))
                    return;

                GlobalStatic.readserialdata = message;

                try
                {
                    // A relay failure is swallowed after readserialdata has already been updated.
                    GlobalStatic.webSocketServerManager.SendToAll(message);
                }
                catch { }
            }
            catch
            {
                // silent fail
            }
        }

        /// <summary>
        /// Does the same teardown as Start, aborting the poller first so it cannot reopen the
        /// socket being closed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            try
            {
                try
                {
                    if (autoConnect != null)
                    {
                        autoConnect.Abort();
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // normal stop, ignore
                }
                catch
                {
                    // ignore other errors
                }

                try
                {
                    if (client != null)
                        client.MessageReceived -= Client_MessageReceived;
                }
                catch { }

                try
                {
                    if (client != null && client.State == WebSocketState.Open)
                    {
                        client.Close();
                    }
                }
                catch { }

                try
                {
                    if (client != null)
                    {
                        client.Dispose();
                    }
                }
                catch { }

                try
                {
                    // Clearing client makes the reconnect checks and a later Start treat the
                    // socket as absent.
                    client = null;
                }
                catch { }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }

}
