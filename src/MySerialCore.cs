/*
 * Keeps one shared SerialPortStream in the static field comSerial, opens it from the port settings
 * held in GlobalStatic, and passes each non-blank piece of text it receives to
 * GlobalStatic.readserialdata and to the clients of GlobalStatic.webSocketServerManager. Open
 * first runs the same teardown steps as Close, so calling it again replaces the old port instead
 * of leaving a second handler attached. Every step is wrapped in its own try, so exceptions never
 * leave these methods; Open reports its outcome only through the localized string it returns.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using RJCP.IO.Ports;

namespace WeightScale
{
    public static class MySerialCore
    {
        /// <summary>
        /// Null until Open builds a port and again after Close; when it is null, each teardown step
        /// throws and the exception is ignored.
        /// </summary>
        public static SerialPortStream comSerial = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close()
        {
            try
            {
                // Unhooking the handler first means no further data event reaches
                // ComSerial_DataReceived while the buffers are discarded and the port is closed.
                comSerial.DataReceived -= ComSerial_DataReceived;
            }
            catch
            {
                // ignored
            }

            // Each step has its own try, so a failure in one, for instance on a port that was
            // never opened, does not skip the later ones and the field still ends up null.
            try
            {
                comSerial.DiscardInBuffer();
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial.DiscardOutBuffer();
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial.Close();
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial.Dispose();
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial = null;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns a localized status string in both cases instead of throwing; with showmsg true a
        /// failure is also shown in a message box. The first six steps repeat Close so that any
        /// earlier port and its handler are released before the new one is made.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Open(bool showmsg)
        {
            try
            {
                comSerial.DataReceived -= ComSerial_DataReceived;
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial.DiscardInBuffer();
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial.DiscardOutBuffer();
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial.Close();
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial.Dispose();
            }
            catch
            {
                // ignored
            }

            try
            {
                comSerial = null;
            }
            catch
            {
                // ignored
            }

            try
            {
                // The port is built from the GlobalStatic settings on each call, so changed
                // settings take effect on the next Open.
                comSerial = new SerialPortStream(GlobalStatic.comPort, GlobalStatic.baudrate,
                    GlobalStatic.dataBits, GlobalStatic.parity, GlobalStatic.stopBits);
                // The handler is attached before the port is opened, so it is already in place
                // when the first data event can fire.
                comSerial.DataReceived += ComSerial_DataReceived;
                // This blocks the calling thread for 1.5 seconds before opening; when called from
                // the application context constructor, startup waits that long.
                System.Threading.Thread.Sleep(1500);
                comSerial.Open();
            }
            catch (Exception ex)
            {
                if (showmsg)
                {
                    MessageBox.Show(ex.Message);
                }

                // If Open throws after construction succeeded, comSerial keeps the unopened port,
                // and the next Open or Close tears it down.
                return GlobalStatic.Localization["SERIALPORTCANNOTBEOPENED"];
            }

            return GlobalStatic.Localization["SERIALPORTOPENED"];
        }

        /// <summary>
        /// ReadExisting takes whatever text is buffered at that moment, which may be part of one
        /// reading or several readings. A read that is empty or only whitespace is dropped; any
        /// other read replaces GlobalStatic.readserialdata and is broadcast unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ComSerial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var serialPort = (SerialPortStream)sender;
                try
                {
                    var readExisting = serialPort.ReadExisting();
                    if (!string.IsNullOrWhiteSpace(readExisting))
                    {
                        GlobalStatic.readserialdata = readExisting;
                        try
                        {
                            // The reading is stored before the broadcast, so a failure here, such
                            // as a null manager, still leaves readserialdata updated.
                            GlobalStatic.webSocketServerManager.SendToAll(readExisting);
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
                catch
                {
                    // ignore
                }
            }
            catch
            {
                // ignore
            }
        }
    }
}
