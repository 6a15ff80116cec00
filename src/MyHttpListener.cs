/*
 * Serves weight-scale readings to local HTTP clients. Start builds one localhost prefix from
 * GlobalStatic.port, starts the shared static listener and calls ReadMsg. ReadMsg runs a
 * thread-pool loop that blocks in GetContext and hands each request to its own pool work item.
 * Each handler routes on the request path: the favicon gets an empty body, "welcome" a fixed
 * greeting, "getlastvalue" the last separator-delimited piece of GlobalStatic.readserialdata,
 * "getrealtime" that whole string, and any other path a help text. Stop stops and closes the
 * listener, which ends the loop; the fields are static, so all instances share one listener.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;

namespace WeightScale {
    public class MyHttpListener {
        /// <summary>
        /// Holds the single URL prefix; Start replaces the array and refills it on every call.
        /// </summary>
        public static string[] prefixes = new string[1];

        /// <summary>
        /// The shared listener used by Start, Stop and the ReadMsg loop. Start discards this
        /// initial instance and creates a fresh one, because a closed HttpListener cannot be
        /// started again.
        /// </summary>
        public static HttpListener _listener = new HttpListener();

        /// <summary>
        /// Splits text on the whole separator string, drops empty pieces and returns the last one.
        /// For example, "12.5|12.6|" split on "|" gives ["12.5", "12.6"] and returns "12.6", so a
        /// trailing separator does not produce an empty result. The method returns "" when nothing
        /// is left or when splitting throws, for example on null text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLastPart(string text, string escapedSeparator) {
            try {
                string[] parts = text.Split(new string[] { escapedSeparator }, StringSplitOptions.RemoveEmptyEntries);

                // With RemoveEmptyEntries, input made only of separators yields zero parts, so the
                // length check avoids indexing at -1.
                return parts.Length > 0 ? parts[parts.Length - 1] : ""; // Get the last element
            }
            catch {
                return "";
            }
        }


        /// <summary>
        /// Errors while adding the prefix or starting the listener, such as a port already in use,
        /// are swallowed and shown in a message box only when showError is true. ReadMsg is reached
        /// only after the listener has started.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start(bool showError) {
            try {
                prefixes = new string[1];
                _listener = new HttpListener();
                prefixes[0] = "http://localhost:" + GlobalStatic.port + "/";
                for (int i = 0; i < prefixes.Length; i++) {
                    _listener.Prefixes.Add(prefixes[i].Trim());
                }

                _listener.Start();
                // Returns at once, because the accept loop runs on a pool thread.
                ReadMsg();
            }
            catch (Exception ex) {
                if (showError) {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }

            }
        }

        /// <summary>
        /// Stopping makes IsListening false and makes a pending GetContext throw, which ends the
        /// ReadMsg loop through its outer catch. After Close, only Start with its new listener can
        /// serve again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop(bool showError) {
            try {
                _listener.Stop();
                _listener.Close();
            }
            catch (Exception ex) {
                if (showError) {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
        }


        /// <summary>
        /// The outer work item accepts requests one at a time, and each accepted context is
        /// processed in parallel on its own work item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadMsg() {

            // Initiate listener in Backgroud
            ThreadPool.QueueUserWorkItem((o) => {
                // Any exception from GetContext, typically after Stop, leaves the loop and ends
                // this background worker silently.
                try {
                    // GetContext is evaluated on this outer thread as the argument of the inner
                    // QueueUserWorkItem, so the loop blocks there until a request arrives and then
                    // passes the context as the state object c.
                    while (_listener.IsListening) {
                        ThreadPool.QueueUserWorkItem((c) => {
                            // The "as" cast yields null for any other state object, and the null
                            // check returns without writing a response.
                            HttpListenerContext ctx = c as HttpListenerContext;
                            try {
                                if (ctx == null) {
                                    return;
                                }

                                string fullpath = ctx.Request.Url.ToString();

                                // AbsolutePath drops any query string, and leading slashes are
                                // removed. For example, "/GetLastValue?x=1" becomes
                                // "GetLastValue", which the comparisons below match after
                                // lowercasing.
                                string relpath = new Uri(fullpath).
                                                       AbsolutePath.
                                                       TrimStart(new Char[] { '/' });

                                string responseString = "";

                                // This test uses the raw path and is case-sensitive, unlike the
                                // named routes below.
                                if (ctx.Request.Url.AbsolutePath.EndsWith("favicon.ico")) {

                                    responseString = "";
                                    byte[] nobuffer = Encoding.UTF8.GetBytes(responseString);
                                    ctx.Response.ContentLength64 = nobuffer.Length;
                                    ctx.Response.ContentType = "text/html";
                                    // These CORS headers let pages from any origin read the reply;
                                    // every success route sends the same three.
                                    ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
                                    ctx.Response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                                    ctx.Response.Headers.Add("Access-Control-Allow-Headers", "Accept, Content-Type");

                                    ctx.Response.OutputStream.Write(nobuffer, 0, nobuffer.Length);
                                    Thread.Sleep(100);
                                    ctx.Response.OutputStream.Close();
                                    return;
                                }
                                if (relpath.ToLower().Trim() == "welcome") { //Return Welcome message

                                    responseString = "welcome to weightscale httplistener";
                                    byte[] buffer3 = Encoding.UTF8.GetBytes(responseString);


                                    ctx.Response.ContentLength64 = buffer3.Length;
                                    ctx.Response.ContentType = "text/html";
                                    ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
                                    ctx.Response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                                    ctx.Response.Headers.Add("Access-Control-Allow-Headers", "Accept, Content-Type");
                                    ctx.Response.OutputStream.Write(buffer3, 0, buffer3.Length);
                                    Thread.Sleep(100);

                                    ctx.Response.OutputStream.Close();
                                    return;


                                }

                                if (relpath.ToLower().Trim() == "getlastvalue") {// get latest stable weight data


                                    // A null or blank buffer leaves responseString as "", so the
                                    // client gets an empty 200 body.
                                    if (!string.IsNullOrWhiteSpace(GlobalStatic.readserialdata)) {
                                        // For example, readserialdata "10.2kg,10.4kg" with
                                        // separator "," returns "10.4kg".
                                        responseString = GetLastPart(GlobalStatic.readserialdata, GlobalStatic.separatorUnescape);
                                    }

                                    byte[] buffer2 = Encoding.UTF8.GetBytes(responseString);
                                    ctx.Response.ContentLength64 = buffer2.Length;
                                    ctx.Response.ContentType = "text/html";
                                    ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
                                    ctx.Response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                                    ctx.Response.Headers.Add("Access-Control-Allow-Headers", "Accept, Content-Type");
                                    ctx.Response.OutputStream.Write(buffer2, 0, buffer2.Length);
                                    Thread.Sleep(100);

                                    ctx.Response.OutputStream.Close();

                                    return;

                                }

                                if (relpath.ToLower().Trim() == "getrealtime") {// get real time weight data

                                    // If readserialdata is null, GetBytes throws
                                    // ArgumentNullException, and the catch below sends the
                                    // exception text instead.
                                    responseString = GlobalStatic.readserialdata;
                                    byte[] buffer3 = Encoding.UTF8.GetBytes(responseString);


                                    ctx.Response.ContentLength64 = buffer3.Length;
                                    ctx.Response.ContentType = "text/html";
                                    ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
                                    ctx.Response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                                    ctx.Response.Headers.Add("Access-Control-Allow-Headers", "Accept, Content-Type");
                                    ctx.Response.OutputStream.Write(buffer3, 0, buffer3.Length);
                                    Thread.Sleep(100);

                                    ctx.Response.OutputStream.Close();
                                    return;


                                }

                                // just the help menu in default page without query string paremeters passed.
                                responseString = (GlobalStatic.welcome + " \n \n To get real streaming data after opening the usb port, use: \n http://localhost:" + GlobalStatic.port + "/GetRealTime \n (this route may not work on all sites because of cors for non safe ports) \n \n To get last stable weight data after opening the usb port, use: \n http://localhost:" + GlobalStatic.port + "/GetLastValue \n (this route may not work on all sites because of cors for non safe ports) \n \n To add a device to trusted cross site orgins (to see devices names on browser origin), use: \n http://localhost:" + GlobalStatic.port + "/welcome \n \n to get realtime output as defined in database in real time, NOT SUPPORTED YET, use:  \n http://localhost:" + GlobalStatic.port + "/GetCustomRealTime \n  (this route may not work on all sites because of cors for non safe ports)  \n \n  to get last stable output as defined in database, NOT SUPPORTED YET  use:  \n http://localhost:" + GlobalStatic.port + "/GetCustomLastValue;   (this route may not work on all sites because of cors for non safe ports) \n you can also download the executeble https://downloads.example/drivers/GetWeightDrv.exe");

                                // Every path not matched above, including the root, gets this help
                                // text.
                                byte[] buffer = Encoding.UTF8.GetBytes(responseString);
                                ctx.Response.ContentLength64 = buffer.Length;
                                ctx.Response.ContentType = "text/html";
                                ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
                                ctx.Response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                                ctx.Response.Headers.Add("Access-Control-Allow-Headers", "Accept, Content-Type");
                                ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                Thread.Sleep(100);
                                ctx.Response.OutputStream.Close();

                                return;





                            }
                            catch (Exception ex) {
                                // The error reply carries the exception type and message but no
                                // CORS headers. Failures while writing it, for example after
                                // headers were already sent, are ignored.
                                try {
                                    if (ctx != null) {
                                        byte[] buffer = Encoding.UTF8.GetBytes(ex.GetType() + " in method does const_fun: \n" + ex.Message);
                                        // Get a response stream and write the response to it.
                                        ctx.Response.ContentLength64 = buffer.Length;
                                        ctx.Response.ContentType = "text/html";
                                        // You must close the output stream.
                                        ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                        Thread.Sleep(100);
                                        ctx.Response.OutputStream.Close();
                                    }
                                }
                                catch (Exception) {
                                }

                                return;
                            }
                            finally {
                                // Runs after every route's return as well as after errors, so the
                                // stream is closed on each path; a second close that throws is
                                // ignored.
                                try {
                                    if (ctx != null) {
                                        ctx.Response.OutputStream.Close();
                                    }
                                }
                                catch (Exception) {
                                }
                            }
                        }, _listener.GetContext()); //end c thread
                    } //end while _listener.IsListening
                }
                catch (Exception) {

                }
            });

        }



    }


}
