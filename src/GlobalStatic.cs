/*
 * Holds settings and shared objects used across the program as static fields, and loads serial,
 * port and auto-start settings from small text files beside the executable. ReadParam fills those
 * fields, falling back to a default for each file on its own. When vid.config names a device,
 * ReadParam finds the matching COM port through GetVendorId and writes it to ComPort.config.
 * StartAutoExitTimer later stops the weight thread, the listener, the serial core and both socket
 * managers on a background thread, then exits. The classes after it declare kernel32 entry points
 * and a routine that reverses bytes in a file.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using RJCP.IO.Ports;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Management;

namespace WeightScale
{
    /// <summary>
    /// Static field initializers run in declaration order the first time the class is touched, so
    /// every dialog, manager, Form1 and listener is built at that moment. A constructor among them
    /// that reads a field declared further down sees that field's default (null, 0 or false), not
    /// the value written here.
    /// </summary>
    public class GlobalStatic
    {
        // Ini adalah file yang digunakan untuk mengatur setiap setting akan dapat diakses oleh semua kelas dan metode.
        public static bool isReg = false;

        public static bool blockSoftware = false;

        public static Dictionary<string, string> Localization = new Dictionary<string, string>
        {
            { "ELLALIN", "ELLALIN" },
            { "ACTIVELOCK1LASTRUNDATEERROR", "系统时间早于上次运行时间，请校正系统时钟" },
            { "SERIALPORTOPENED", "串口已打开" },
            { "SERIALPORTCANNOTBEOPENED", "串口无法打开" }
        };

        public static string welcome = "WeightScale HTTP listener";

        public static modDirectory modDirectory = new modDirectory();
        public static modLicUtil modLicUtil = new modLicUtil();
        public static modMD5 modMD5 = new modMD5();
        public static modSHA1 modSHA1 = new modSHA1();

        public static Dialog FirstDialog = new Dialog();
        public static Dialog1 SecondDialog = new Dialog1();
        public static Dialog2 ThirdDialog = new Dialog2();

        /// <summary>
        /// Set by ReadParam to the raw vid.config text when that file is not blank. It is compared
        /// unchanged against upper-cased device IDs.
        /// </summary>
        public static string vid = "";

        /// <summary>
        /// separator keeps the file text as typed, and separatorUnescape is that text after
        /// Regex.Unescape. A file holding the four characters \r\n gives a two-character CR LF
        /// string.
        /// </summary>
        public static string separator = "";
        public static string separatorUnescape = "";

        /// <summary>
        /// Serial settings default to 9600 baud, 8 data bits, one stop bit and no parity until
        /// ReadParam replaces them.
        /// </summary>
        public static string comPort = "";
        public static int baudrate = 9600;
        public static int dataBits = 8;
        public static RJCP.IO.Ports.StopBits stopBits = RJCP.IO.Ports.StopBits.One;
        public static RJCP.IO.Ports.Parity parity = RJCP.IO.Ports.Parity.None;

        public static string readserialdata = "";

        public static WebSocketServerManager webSocketServerManager = new WebSocketServerManager();

        public static ClientWebSocketServerManager clientwebSocketServerManager = new ClientWebSocketServerManager();
        public static string lastWeight = "";

        public static Form1 form1 = new Form1();

        /// <summary>
        /// port is parsed to an int, while both socket ports are kept as strings exactly as read
        /// from their files, including any trailing newline.
        /// </summary>
        public static int port = 9000;
        public static string socketPort = "50000";
        public static string clientsocketPort = "26023";

        public static bool autoStart = false;
        public static bool socketAutoStart = false;
        public static bool clientsocketAutoStart = false;
        public static bool serialAutoStart = false;

        public static MyHttpListener myHttpListener = new MyHttpListener();

        /// <summary>
        /// Each setting is read in its own try block. A missing, unreadable or malformed file
        /// therefore only resets that one setting to its default and never stops the rest from
        /// loading.
        /// </summary>
        public static void ReadParam()
        {
            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "socketautostart.config");
                // Here and in the three blocks below, the flag is true only when the whole file
                // equals "true" in any case. "True" works, but "true" followed by a newline reads
                // as false.
                if (content.ToLower() == "true")
                {
                    socketAutoStart = true;
                }
                else
                {
                    socketAutoStart = false;
                }
            }
            catch
            {
                socketAutoStart = false;
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "clientsocketautostart.config");
                if (content.ToLower() == "true")
                {
                    clientsocketAutoStart = true;
                }
                else
                {
                    clientsocketAutoStart = false;
                }
            }
            catch
            {
                clientsocketAutoStart = false;
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "serialautostart.config");
                if (content.ToLower() == "true")
                {
                    serialAutoStart = true;
                }
                else
                {
                    serialAutoStart = false;
                }
            }
            catch
            {
                serialAutoStart = false;
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "autostart.config");
                if (content.ToLower() == "true")
                {
                    autoStart = true;
                }
                else
                {
                    autoStart = false;
                }
            }
            catch
            {
                autoStart = false;
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "socketPort.config");
                if (!string.IsNullOrWhiteSpace(content))
                {
                    // Stored as read, without trimming. A blank or whitespace-only file gives the
                    // default 50000.
                    socketPort = content;
                }
                else
                {
                    socketPort = "50000";
                }
            }
            catch
            {
                socketPort = "50000";
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "clientsocketPort.config");
                if (!string.IsNullOrWhiteSpace(content))
                {
                    clientsocketPort = content;
                }
                else
                {
                    clientsocketPort = "26023";
                }
            }
            catch
            {
                clientsocketPort = "26023";
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "port.config");
                if (!string.IsNullOrWhiteSpace(content))
                {
                    // Convert.ToInt32 accepts surrounding whitespace, so "9001" plus a newline
                    // parses to 9001. Text like "abc", or a value beyond int range, throws and the
                    // catch restores 9000.
                    port = Convert.ToInt32(content);
                }
                else
                {
                    port = 9000;
                }
            }
            catch
            {
                port = 9000;
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "baudrate.config");
                if (!string.IsNullOrWhiteSpace(content))
                {
                    baudrate = Convert.ToInt32(content);
                }
                else
                {
                    baudrate = 9600;
                }
            }
            catch
            {
                baudrate = 9600;
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "databits.config");
                if (!string.IsNullOrWhiteSpace(content))
                {
                    dataBits = Convert.ToInt32(content);
                }
                else
                {
                    dataBits = 8;
                }
            }
            catch
            {
                dataBits = 8;
            }

            try
            {
                // If reading the file throws, separator is cleared but separatorUnescape keeps its
                // earlier value. If only Unescape throws, for example on a trailing backslash,
                // separator keeps the raw text.
                separator = File.ReadAllText(Application.StartupPath + "\\" + "separator.config");
                separatorUnescape = Regex.Unescape(separator);
            }
            catch
            {
                separator = "";
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "parity.config");
                if (!string.IsNullOrWhiteSpace(content))
                {
                    // Full names or first letters are accepted in any case, so "E" or "even" gives
                    // Even. Unknown text falls back to None.
                    if (content.ToLower() == "none" || content.ToLower() == "n")
                    {
                        parity = RJCP.IO.Ports.Parity.None;
                    }
                    else if (content.ToLower() == "mark" || content.ToLower() == "m")
                    {
                        parity = RJCP.IO.Ports.Parity.Mark;
                    }
                    else if (content.ToLower() == "odd" || content.ToLower() == "o")
                    {
                        parity = RJCP.IO.Ports.Parity.Odd;
                    }
                    else if (content.ToLower() == "space" || content.ToLower() == "s")
                    {
                        parity = RJCP.IO.Ports.Parity.Space;
                    }
                    else if (content.ToLower() == "even" || content.ToLower() == "e")
                    {
                        parity = RJCP.IO.Ports.Parity.Even;
                    }
                    else
                    {
                        parity = RJCP.IO.Ports.Parity.None;
                    }

                }
                else
                {
                    parity = RJCP.IO.Ports.Parity.None;
                }
            }
            catch
            {
                parity = RJCP.IO.Ports.Parity.None;
            }

            try
            {
                string content = File.ReadAllText(Application.StartupPath + "\\" + "stopbits.config");
                if (!string.IsNullOrWhiteSpace(content))
                {
                    // Here "e" selects Two, "n" selects One and "o" selects OnePointFive. Anything
                    // else, including "1" or "2", falls back to One.
                    if (content.ToLower() == "two" || content.ToLower() == "e")
                    {
                        stopBits = RJCP.IO.Ports.StopBits.Two;
                    }
                    else if (content.ToLower() == "one" || content.ToLower() == "n")
                    {
                        stopBits = RJCP.IO.Ports.StopBits.One;
                    }
                    else if (content.ToLower() == "onepointfive" || content.ToLower() == "o")
                    {
                        stopBits = RJCP.IO.Ports.StopBits.OnePointFive;
                    }
                    else
                    {
                        stopBits = RJCP.IO.Ports.StopBits.One;
                    }

                }
                else
                {
                    stopBits = RJCP.IO.Ports.StopBits.One;
                }
            }
            catch
            {
                stopBits = RJCP.IO.Ports.StopBits.One;
            }

            try
            {
                string vidPath = Application.StartupPath + "\\" + "vid.config";
                // A missing vid.config counts as blank, so the port name comes straight from
                // ComPort.config. If that file is missing too, the outer catch leaves comPort
                // unchanged.
                string content = File.Exists(vidPath) ? File.ReadAllText(vidPath) : "";
                if (string.IsNullOrWhiteSpace(content))
                {
                    content = File.ReadAllText(Application.StartupPath + "\\" + "ComPort.config");
                    comPort = content;
                }
                else
                {
                    vid = content;
                    string[] ports = SerialPort.GetPortNames();
                    string serialPortName = null;
                    // Inside this loop, port is the COM name being tried and shadows the static
                    // port field. Ports are tried in GetPortNames order, and the first match wins.
                    foreach (string port in ports)
                    {
                        string vendorId = GetVendorId(port);
                        // A vid.config value only matches if it equals the whole DeviceID in upper
                        // case, with no extra whitespace or newline. Otherwise comPort stays
                        // unchanged.
                        if (vendorId != null && vendorId.ToUpper() == content)
                        {
                            serialPortName = port;
                            break;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(serialPortName))
                    {
                        comPort = serialPortName;
                        // Saving the found name keeps ComPort.config in step with the device, so
                        // it holds a usable name if vid.config is later cleared.
                        File.WriteAllText(Application.StartupPath + "\\" + "ComPort.config", comPort);
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Returns the DeviceID of the first Plug and Play entity whose caption contains the port
        /// name in parentheses, such as "(COM3)" for COM3. Returns null when nothing matches or the
        /// WMI query throws.
        /// </summary>
        public static string GetVendorId(string portName)
        {
            try
            {
                // Backslashes and single quotes are escaped because the name sits inside a
                // single-quoted WQL string. A null name becomes an empty pattern, "%()%".
                string safePortName = portName?.Replace("\\", "\\\\").Replace("'", "\\'");
                using (var searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_PnPEntity WHERE Caption LIKE '%({safePortName})%'"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // DeviceID is the full PnP device instance path, which ReadParam
                        // upper-cases and compares with vid.config.
                        string deviceId = obj["DeviceID"]?.ToString();
                        if (deviceId != null)
                        {
                            return deviceId;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error fetching VendorID: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// The shutdown runs on a separate thread, so the caller returns at once. minutes should
        /// stay between 0 and 35791 because minutes * 60000 is int arithmetic: above that it wraps,
        /// and a negative result makes Thread.Sleep throw.
        /// </summary>
        public static void StartAutoExitTimer(int minutes)
        {
            Thread timerThread = new Thread(() =>
            {
                Thread.Sleep(minutes * 60 * 1000);

                try
                {
                    // Each shutdown step has its own try, so a failure in one still lets the later
                    // steps and Application.Exit run. The order is weight thread, listener, serial
                    // core, client socket manager, then socket manager.
                    if (form1.weightThread != null)
                    {
                        form1.weightThread.Abort();
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch
                {

                }

                try
                {
                    myHttpListener.Stop(false);
                }
                catch (ThreadAbortException)
                {
                }
                catch
                {

                }

                try
                {
                    MySerialCore.Close();
                }
                catch (ThreadAbortException)
                {
                }
                catch
                {

                }

                try
                {
                    clientwebSocketServerManager.Stop();
                }
                catch (ThreadAbortException)
                {
                }
                catch
                {

                }

                try
                {
                    webSocketServerManager.Stop();
                }
                catch (ThreadAbortException)
                {
                }
                catch
                {

                }

                Application.Exit();
            });
            // As a background thread it does not keep the process alive if the application exits
            // before the delay ends.
            timerThread.IsBackground = true;
            timerThread.Start();
        }

    }

    /// <summary>
    /// Binds the ANSI entry point SetCurrentDirectoryA, so with default marshalling the path is
    /// passed as an ANSI string.
    /// </summary>
    public class modDirectory
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetCurrentDirectoryA")]

        public static extern long SetCurrentDirectory(string lpPathName);
    }

    /// <summary>
    /// Has no members, so the shared instance kept in GlobalStatic holds no state.
    /// </summary>
    public class modMD5
    {
    }

    public class modSHA1
    {
    }

    public class modLicUtil
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject")]
        private static extern long WaitForSingleObject(long hHandle, long dwMilliseconds);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateProcessA")]
        private static extern long CreateProcessA(long lpApplicationName, string lpCommandLine, long lpProcessAttributes, long lpThreadAttributes, long bInheritHandles, long dwCreationFlags, long lpEnvironment, long lpCurrentDirectory, STARTUPINFO lpStartupInfo, PROCESS_INFORMATION lpProcessInformation);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern long CloseHandle(long hObject);

        /// <summary>
        /// Reverses the order of the first 256 bytes of the file in place and always returns null.
        /// For example, if byte 1 is A and byte 256 is Z, byte 1 becomes Z and byte 256 becomes A,
        /// and a second call restores the file. fileName is not changed, although it is passed by
        /// ref.
        /// </summary>
        public object encrypt(ref string fileName)
        {
            // Random mode with record length 1 makes each record a single byte, numbered from 1.
            // File number 1 is fixed, so this call fails if that number is already open elsewhere
            // in the process.
            Microsoft.VisualBasic.FileSystem.FileOpen(1, fileName, Microsoft.VisualBasic.OpenMode.Random, Microsoft.VisualBasic.OpenAccess.ReadWrite, Microsoft.VisualBasic.OpenShare.Shared, 1);

            var buffer = new byte[256];

            Microsoft.VisualBasic.FileSystem.Seek(1, 1);

            short i = 0; for (; i <= 255; ++i)
            {
                Microsoft.VisualBasic.FileSystem.FileGet(1, ref buffer[i]);
            }

            // Rewinding to record 1 is needed because the reads left the position after record
            // 256. The writes then overwrite those same 256 positions from the end of the buffer
            // backwards.
            Microsoft.VisualBasic.FileSystem.Seek(1, 1);

            i = 0; for (; i <= 255; ++i)
            {
                Microsoft.VisualBasic.FileSystem.FilePut(1, buffer[255 - i]);
            }

            Microsoft.VisualBasic.FileSystem.FileClose(1);

            return null;
        }
    }
}
