using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WebSocket4Net;

namespace WeightScale
{
    /// <summary>
    /// Holds one reconnecting client socket; each non-blank message it receives is stored and
    /// rebroadcast to local clients.
    /// </summary>
    public class ClientWebSocketServerManager
    {
        public WebSocket client1;
        public System.Threading.Thread autoConnect;

        // =========================
        // AUTO CONNECT THREAD
        // =========================
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void connect()
        {
            try
            {
                // Polls once per second and reopens the shared client only when it is Closed, so a
                // dropped link is retried at most once a second for as long as the thread runs.
                while (true)
                {
                    System.Threading.Thread.Sleep(1000);

                    // Swallowing the exception from Open keeps the loop alive when the server is
                    // unreachable, so the next tick retries.
                    try
                    {
                        // The shared instance in GlobalStatic is read on every pass rather than
                        // this object, so a Start on any other instance would redirect this loop
                        // to that instance's socket.
                        if (GlobalStatic.clientwebSocketServerManager.client1 != null &&
                            GlobalStatic.clientwebSocketServerManager.client1.State == WebSocketState.Closed)
                        {
                            GlobalStatic.clientwebSocketServerManager.client1.Open();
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

        // =========================
        // START / CONNECT
        // =========================
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            try
            {
                // ----------------------------
                // Stop existing autoConnect thread safely
                // ----------------------------
                try
                {
                    if (autoConnect != null)
                    {
                        // The old polling thread must stop before client1 is replaced, otherwise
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

                // ----------------------------
                // Unsubscribe event safely
                // ----------------------------
                try
                {
                    // Detaching the handler before disposal stops a late message on the old socket
                    // from being forwarded a second time.
                    if (client1 != null)
                        client1.MessageReceived -= Rg_Offline_WebSoc_MessageReceived;
                }
                catch { }

                // ----------------------------
                // Close existing connection
                // ----------------------------
                try
                {
                    if (client1 != null && client1.State == WebSocketState.Open)
                    {
                        client1.Close();
                    }
                }
                catch { }

                // ----------------------------
                // Dispose
                // ----------------------------
                try
                {
                    if (client1 != null)
                    {
                        client1.Dispose();
                    }
                }
                catch { }

                // ----------------------------
                // Create new connection
                // ----------------------------
                client1 = new WebSocket(
                    "ws://localhost:" + GlobalStatic.clientsocketPort,
                    "",
                    null,
                    null,
                    "",
                    ""
                );

                // A freshly constructed socket should never be Open, so this check would only
                // matter if the constructor connected.
                if (client1.State == WebSocketState.Open)
                {
                    client1.Close();
                }

                // The handler is attached before Open so that no message arriving right after the
                // connection is made gets lost.
                client1.MessageReceived += Rg_Offline_WebSoc_MessageReceived;
                client1.Open();

                // ----------------------------
                // Start new autoConnect thread safely
                // ----------------------------
                try
                {
                    // A new thread is created each time because an aborted Thread cannot be
                    // restarted.
                    autoConnect = new System.Threading.Thread(connect);
                    autoConnect.IsBackground = true;
                    autoConnect.Start();
                }
                catch { }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // =========================
        // RECEIVE MESSAGE
        // =========================
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Rg_Offline_WebSoc_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                string url = e.Message;

                // Blank or whitespace-only frames are dropped, so neither the stored reading nor
                // the broadcast is ever empty.
                if (string.IsNullOrWhiteSpace(url))
                    return;

                // The latest reading is kept even if the broadcast below fails.
                GlobalStatic.readserialdata = url;

                try
                {
                    GlobalStatic.webSocketServerManager.SendToAll(url);
                }
                catch { }
            }
            catch
            {
                // silent fail
            }
        }

        // =========================
        // STOP / CLOSE
        // =========================
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            try
            {
                // ----------------------------
                // Stop autoConnect thread safely
                // ----------------------------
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

                // ----------------------------
                // Unsubscribe event safely
                // ----------------------------
                try
                {
                    if (client1 != null)
                        client1.MessageReceived -= Rg_Offline_WebSoc_MessageReceived;
                }
                catch { }

                // ----------------------------
                // Close connection
                // ----------------------------
                try
                {
                    if (client1 != null && client1.State == WebSocketState.Open)
                    {
                        client1.Close();
                    }
                }
                catch { }

                // ----------------------------
                // Dispose
                // ----------------------------
                try
                {
                    if (client1 != null)
                    {
                        client1.Dispose();
                    }
                }
                catch { }

                try
                {
                    // Clearing client1 makes the reconnect checks and a later Start treat the
                    // socket as absent.
                    client1 = null;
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
