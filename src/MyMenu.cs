/*
 * Builds a Windows Forms tray icon whose context menu controls four services (an HTTP listener, a
 * WebSocket server, a WebSocket4Net client and a serial port), plus registration, settings and
 * exit entries. The static constructor creates every MenuItem once, with captions taken from
 * GlobalStatic. Set hooks the click handlers, sets enabled and checked states, rewrites the info
 * captions and assembles the menu tree. RefreshItems repeats only the state part when the icon is
 * right-clicked. Each Start or Stop handler calls its service and then reads the live state back,
 * so exactly one of Start and Stop ends up enabled.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using WebSocket4Net;
using WeightScale.Properties;

namespace WeightScale
{
	/// <summary>
	/// Static holder for the tray icon and its context menu. Every menu item is created once in the
	/// static constructor and shared by Set, RefreshItems and the click handlers, so the same
	/// instances are what both the menu and the handlers see.
	/// </summary>
	public class MyMenu
	{
		/// <summary>
		/// Enabled only while the license control reports no registered user. Set and RefreshItems
		/// keep it opposite to unRegisterMenuItem.
		/// </summary>
		public static MenuItem registerMenuItem;

		/// <summary>
		/// Opens the Dialog2 held in GlobalStatic.ThirdDialog and is enabled only when a registered
		/// user is reported.
		/// </summary>
		public static MenuItem unRegisterMenuItem;

		/// <summary>
		/// Root menu, created empty by the static constructor and filled by Set with seven
		/// top-level entries.
		/// </summary>
		public static ContextMenu contextMenu;

		/// <summary>
		/// Replaced by a new NotifyIcon on each SetTrayIcon call. Its MouseDown handler opens the
		/// main form on a left click and refreshes item states on a right click.
		/// </summary>
		public static NotifyIcon trayIcon;

		/// <summary>
		/// Built in SetTrayIcon from the WeightScale32 bitmap resource and handed to trayIcon.
		/// </summary>
		public static Icon icon;

		/// <summary>
		/// Parent of the HTTP listener entries: the port caption, the autostart toggle, Start and
		/// Stop, in that order.
		/// </summary>
		public static MenuItem portMenuItem;

		/// <summary>
		/// Parent of the WebSocket server entries, laid out the same way as the HTTP ones.
		/// </summary>
		public static MenuItem socketPortMenuItem;

		/// <summary>
		/// Parent of the client WebSocket entries. Only this submenu has a status line, placed
		/// between the port caption and the autostart toggle.
		/// </summary>
		public static MenuItem clientsocketPortMenuItem;

		/// <summary>
		/// Parent of six disabled caption items showing serial settings, followed by autostart,
		/// Start and Stop.
		/// </summary>
		public static MenuItem serialPortMenuItem;

		/// <summary>
		/// Opens the main form with the same null-or-disposed rule as the left-click path.
		/// </summary>
		public static MenuItem settingMenuItem;

		/// <summary>
		/// Holds register, unregister and the disabled version caption.
		/// </summary>
		public static MenuItem productMenuItem;

		/// <summary>
		/// Caption fixed to Application.ProductVersion when the static constructor runs; nothing
		/// rewrites it.
		/// </summary>
		public static MenuItem versionMenuItem;

		/// <summary>
		/// Ends the message loops through ExitMenuItem_Click.
		/// </summary>
		public static MenuItem exitMenuItem;

		/// <summary>
		/// Disabled caption showing GlobalStatic.port as text. Set rewrites it on each call and
		/// RefreshItems leaves it alone.
		/// </summary>
		public static MenuItem listenerPortMenuItem;

		/// <summary>
		/// Its check mark mirrors GlobalStatic.autoStart and the contents of autostart.config, all
		/// three changed together by AutoStartMenuItem_Click.
		/// </summary>
		public static MenuItem autoStartMenuItem;

		/// <summary>
		/// Start and Stop are kept in opposite enabled states, derived from
		/// MyHttpListener._listener after every start, stop, Set and refresh.
		/// </summary>
		public static MenuItem startMenuItem;

		public static MenuItem stopMenuItem;

		public static MenuItem socketListenerPortMenuItem;

		/// <summary>
		/// Mirrors GlobalStatic.socketAutoStart and socketautostart.config.
		/// </summary>
		public static MenuItem socketAutoStartMenuItem;

		public static MenuItem socketStartMenuItem;

		public static MenuItem socketStopMenuItem;

		public static MenuItem clientsocketListenerPortMenuItem;

		/// <summary>
		/// Mirrors GlobalStatic.clientsocketAutoStart and clientsocketautostart.config.
		/// </summary>
		public static MenuItem clientsocketAutoStartMenuItem;

		public static MenuItem clientsocketStartMenuItem;

		public static MenuItem clientsocketStopMenuItem;

		/// <summary>
		/// Text-only status line for the client connection. It has no click handler and is never
		/// disabled.
		/// </summary>
		public static MenuItem clientsocketStatusMenuItem;

		public static MenuItem serialListenerPortMenuItem;

		public static MenuItem serialBaudrateMenuItem;

		public static MenuItem serialParityMenuItem;

		public static MenuItem serialDatabitsMenuItem;

		public static MenuItem serialStopBitsMenuItem;

		/// <summary>
		/// Shows GlobalStatic.separator appended to its label exactly as stored.
		/// </summary>
		public static MenuItem serialSeparatorMenuItem;

		/// <summary>
		/// Mirrors GlobalStatic.serialAutoStart and serialautostart.config.
		/// </summary>
		public static MenuItem serialAutoStartMenuItem;

		public static MenuItem serialStartMenuItem;

		public static MenuItem serialStopMenuItem;

		/// <summary>
		/// Creates the tray icon and hooks its mouse handler. Any exception is shown in a message
		/// box and skips the remaining steps, so a failure at the resource step leaves trayIcon
		/// unassigned by this call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetTrayIcon()
		{
			try
			{
				// GetHicon turns the resource bitmap into a native icon handle, which
				// Icon.FromHandle wraps so the NotifyIcon can display it.
				icon = Icon.FromHandle(Resources.WeightScale32.GetHicon());
				// Setting Visible in the initializer shows the icon as soon as it is created.
				trayIcon = new NotifyIcon
				{
					Icon = icon,
					Visible = true
				};
				// Removing before adding keeps a second call from attaching TrayIcon_MouseDown
				// twice. Removing a handler that was never attached does nothing.
				try
				{
					trayIcon.MouseDown -= TrayIcon_MouseDown;
				}
				catch
				{
				}
				trayIcon.MouseDown += TrayIcon_MouseDown;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Only the left and right buttons act; the middle button and others fall through.
		/// Exceptions from form creation or refreshing are swallowed, so a click never raises an
		/// error out of the tray.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void TrayIcon_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Left)
				{
					// The null check must come before IsDisposed, because reading a property on a
					// null form would throw. A form closed after Show is disposed, so the second
					// check swaps in a fresh one.
					if (GlobalStatic.form1 == null)
					{
						GlobalStatic.form1 = new Form1();
					}
					if (GlobalStatic.form1.IsDisposed)
					{
						GlobalStatic.form1 = new Form1();
					}
					GlobalStatic.form1.Show();
					// Focus after Show puts keyboard input on the window even when it was already
					// open behind others.
					GlobalStatic.form1.Focus();
				}
				else if (e.Button == MouseButtons.Right)
				{
					// Only the states are refreshed here. RefreshItems does not rebuild the menu or
					// rewire handlers.
					RefreshItems();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// ExitThread ends the message loop on the calling thread, and Exit then asks every loop to
		/// close. Each call has its own try, so a failure in the first still lets the second run,
		/// and nothing escapes the handler.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ExitMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				try
				{
					Application.ExitThread();
				}
				catch (ThreadAbortException)
				{
				}
				catch
				{
				}
				try
				{
					Application.Exit();
				}
				catch (ThreadAbortException)
				{
				}
				catch
				{
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Same reopen rule as the left-click path, but without Focus, and with errors swallowed
		/// silently instead of shown.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SettingMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (GlobalStatic.form1 == null)
				{
					GlobalStatic.form1 = new Form1();
				}
				if (GlobalStatic.form1.IsDisposed)
				{
					GlobalStatic.form1 = new Form1();
				}
				GlobalStatic.form1.Show();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Toggles the HTTP autostart flag. It updates the global, the check mark and the
		/// "autostart.config" file that ReadParam reads together, writing "true" or "false".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AutoStartMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// The check mark, not GlobalStatic.autoStart, decides the new value. A checked
				// item sets the flag to false, clears the mark and writes "false"; an unchecked
				// item does the reverse.
				if (autoStartMenuItem.Checked)
				{
					GlobalStatic.autoStart = false;
					autoStartMenuItem.Checked = false;
					// If the write fails, the global and the check mark are already changed, and
					// the error shows in a message box.
					System.IO.File.WriteAllText(Application.StartupPath + "\\" + "autostart.config", "false");
				}
				else
				{
					GlobalStatic.autoStart = true;
					autoStartMenuItem.Checked = true;
					// WriteAllText replaces the whole file, so it holds only the latest value. The
					// path is the executable's folder, a backslash and the file name.
					System.IO.File.WriteAllText(Application.StartupPath + "\\" + "autostart.config", "true");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Starts the HTTP listener with showError set, then derives the Start/Stop enabled states
		/// from the listener itself, whatever Start did. Start is enabled exactly when the listener
		/// is null, not listening, or reading it threw.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void StartMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// A failure from Start is shown here but does not skip the readback below, so the
				// menu still shows whatever state the listener actually reached.
				GlobalStatic.myHttpListener.Start(showError: true);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				// Readback cases: a null listener gives Start on and Stop off, IsListening true
				// gives Start off and Stop on, and IsListening false gives Start on and Stop off.
				if (MyHttpListener._listener != null)
				{
					if (MyHttpListener._listener.IsListening)
					{
						startMenuItem.Enabled = false;
						stopMenuItem.Enabled = true;
					}
					else
					{
						startMenuItem.Enabled = true;
						stopMenuItem.Enabled = false;
					}
				}
				else
				{
					startMenuItem.Enabled = true;
					stopMenuItem.Enabled = false;
				}
			}
			catch (Exception ex2)
			{
				// If reading the listener throws, the menu falls back to the stopped layout so
				// Start can be tried again, and the error is shown.
				startMenuItem.Enabled = true;
				stopMenuItem.Enabled = false;
				MessageBox.Show(ex2.Message);
			}
		}

		/// <summary>
		/// Same pattern as StartMenuItem_Click. Stop is called with showError, and then the buttons
		/// are read back from _listener.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void StopMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Because the readback below checks the listener rather than assuming success, a
				// Stop that fails while the listener keeps listening leaves Stop enabled.
				GlobalStatic.myHttpListener.Stop(showError: true);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				if (MyHttpListener._listener != null)
				{
					if (MyHttpListener._listener.IsListening)
					{
						startMenuItem.Enabled = false;
						stopMenuItem.Enabled = true;
					}
					else
					{
						startMenuItem.Enabled = true;
						stopMenuItem.Enabled = false;
					}
				}
				else
				{
					startMenuItem.Enabled = true;
					stopMenuItem.Enabled = false;
				}
			}
			catch (Exception ex2)
			{
				startMenuItem.Enabled = true;
				stopMenuItem.Enabled = false;
				MessageBox.Show(ex2.Message);
			}
		}

		/// <summary>
		/// Serial autostart toggle. It persists "true" or "false" to "serialautostart.config" the same
		/// way as the HTTP flag.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SerialAutoStartMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Same toggle rule as the HTTP flag: the current check mark picks the new value,
				// and a failed write still leaves the flag and mark changed.
				if (serialAutoStartMenuItem.Checked)
				{
					GlobalStatic.serialAutoStart = false;
					serialAutoStartMenuItem.Checked = false;
					System.IO.File.WriteAllText(Application.StartupPath + "\\" + "serialautostart.config", "false");
				}
				else
				{
					GlobalStatic.serialAutoStart = true;
					serialAutoStartMenuItem.Checked = true;
					System.IO.File.WriteAllText(Application.StartupPath + "\\" + "serialautostart.config", "true");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Opens the serial port with showmsg and then reads comSerial.IsOpen. A null port counts
		/// as closed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SerialStartMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Open is called with showmsg set to true. A thrown exception is shown and still
				// falls through to the IsOpen readback.
				MySerialCore.Open(showmsg: true);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				// A null comSerial, a closed port, or an exception while reading IsOpen all give
				// Start enabled and Stop disabled. Only an open port reverses them.
				if (MySerialCore.comSerial != null)
				{
					if (MySerialCore.comSerial.IsOpen)
					{
						serialStartMenuItem.Enabled = false;
						serialStopMenuItem.Enabled = true;
					}
					else
					{
						serialStartMenuItem.Enabled = true;
						serialStopMenuItem.Enabled = false;
					}
				}
				else
				{
					serialStartMenuItem.Enabled = true;
					serialStopMenuItem.Enabled = false;
				}
			}
			catch (Exception ex2)
			{
				serialStartMenuItem.Enabled = true;
				serialStopMenuItem.Enabled = false;
				MessageBox.Show(ex2.Message);
			}
		}

		/// <summary>
		/// Closes the serial port without a message flag, then applies the same IsOpen readback as
		/// SerialStartMenuItem_Click.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SerialStopMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				MySerialCore.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				if (MySerialCore.comSerial != null)
				{
					if (MySerialCore.comSerial.IsOpen)
					{
						serialStartMenuItem.Enabled = false;
						serialStopMenuItem.Enabled = true;
					}
					else
					{
						serialStartMenuItem.Enabled = true;
						serialStopMenuItem.Enabled = false;
					}
				}
				else
				{
					serialStartMenuItem.Enabled = true;
					serialStopMenuItem.Enabled = false;
				}
			}
			catch (Exception ex2)
			{
				serialStartMenuItem.Enabled = true;
				serialStopMenuItem.Enabled = false;
				MessageBox.Show(ex2.Message);
			}
		}

		/// <summary>
		/// WebSocket server autostart toggle, saved to "socketautostart.config".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SocketAutoStartMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// As with the other toggles, the check mark is the source of the new value and the
				// file receives the literal "true" or "false".
				if (socketAutoStartMenuItem.Checked)
				{
					GlobalStatic.socketAutoStart = false;
					socketAutoStartMenuItem.Checked = false;
					System.IO.File.WriteAllText(Application.StartupPath + "\\" + "socketautostart.config", "false");
				}
				else
				{
					GlobalStatic.socketAutoStart = true;
					socketAutoStartMenuItem.Checked = true;
					System.IO.File.WriteAllText(Application.StartupPath + "\\" + "socketautostart.config", "true");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Starts the WebSocket server. IsRunning is read only when server is not null, so a null
		/// server counts as stopped.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SocketStartMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// If webSocketServerManager itself is null, this call throws and is shown. The
				// readback then throws too, selects the stopped layout and shows a second message
				// box.
				GlobalStatic.webSocketServerManager.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				if (GlobalStatic.webSocketServerManager.server != null)
				{
					if (GlobalStatic.webSocketServerManager.IsRunning)
					{
						socketStartMenuItem.Enabled = false;
						socketStopMenuItem.Enabled = true;
					}
					else
					{
						socketStartMenuItem.Enabled = true;
						socketStopMenuItem.Enabled = false;
					}
				}
				else
				{
					socketStartMenuItem.Enabled = true;
					socketStopMenuItem.Enabled = false;
				}
			}
			catch (Exception ex2)
			{
				socketStartMenuItem.Enabled = true;
				socketStopMenuItem.Enabled = false;
				MessageBox.Show(ex2.Message);
			}
		}

		/// <summary>
		/// Client WebSocket autostart toggle, saved to "clientsocketautostart.config".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ClientSocketAutoStartMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Mirrors the other autostart toggles, persisting to clientsocketautostart.config.
				if (clientsocketAutoStartMenuItem.Checked)
				{
					GlobalStatic.clientsocketAutoStart = false;
					clientsocketAutoStartMenuItem.Checked = false;
					System.IO.File.WriteAllText(Application.StartupPath + "\\" + "clientsocketautostart.config", "false");
				}
				else
				{
					GlobalStatic.clientsocketAutoStart = true;
					clientsocketAutoStartMenuItem.Checked = true;
					System.IO.File.WriteAllText(Application.StartupPath + "\\" + "clientsocketautostart.config", "true");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// The client counts as running only when client.State is Open. Connecting, Closing,
		/// Closed and None all re-enable Start.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ClientSocketStartMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// client is read after Start returns. If the connection is still being set up,
				// State is Connecting, so Start stays enabled and Stop disabled.
				GlobalStatic.clientwebSocketServerManager.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				if (GlobalStatic.clientwebSocketServerManager.client != null)
				{
					if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Open)
					{
						clientsocketStartMenuItem.Enabled = false;
						clientsocketStopMenuItem.Enabled = true;
					}
					else
					{
						clientsocketStartMenuItem.Enabled = true;
						clientsocketStopMenuItem.Enabled = false;
					}
				}
				else
				{
					clientsocketStartMenuItem.Enabled = true;
					clientsocketStopMenuItem.Enabled = false;
				}
			}
			catch (Exception ex2)
			{
				clientsocketStartMenuItem.Enabled = true;
				clientsocketStopMenuItem.Enabled = false;
				MessageBox.Show(ex2.Message);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void UnRegisterMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Dialog2 is reused while it is open and recreated once it is null or disposed,
				// the same rule the main form follows.
				if (GlobalStatic.ThirdDialog == null)
				{
					GlobalStatic.ThirdDialog = new Dialog2();
				}
				if (GlobalStatic.ThirdDialog.IsDisposed)
				{
					GlobalStatic.ThirdDialog = new Dialog2();
				}
				GlobalStatic.ThirdDialog.Show();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Shows the register dialog, recreating it when it is null or disposed. Set and RefreshItems
		/// read registration state from this same FirstDialog instance.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void RegisterMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (GlobalStatic.FirstDialog == null)
				{
					// If no FirstDialog exists yet, the registration check in Set and RefreshItems
					// throws and is ignored. Creating it here gives later refreshes an instance to
					// read.
					GlobalStatic.FirstDialog = new Dialog();
				}
				if (GlobalStatic.FirstDialog.IsDisposed)
				{
					GlobalStatic.FirstDialog = new Dialog();
				}
				GlobalStatic.FirstDialog.Show();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Stops the server and applies the same server and IsRunning readback as
		/// SocketStartMenuItem_Click.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SocketStopMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				GlobalStatic.webSocketServerManager.Stop();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				if (GlobalStatic.webSocketServerManager.server != null)
				{
					if (GlobalStatic.webSocketServerManager.IsRunning)
					{
						socketStartMenuItem.Enabled = false;
						socketStopMenuItem.Enabled = true;
					}
					else
					{
						socketStartMenuItem.Enabled = true;
						socketStopMenuItem.Enabled = false;
					}
				}
				else
				{
					socketStartMenuItem.Enabled = true;
					socketStopMenuItem.Enabled = false;
				}
			}
			catch (Exception ex2)
			{
				socketStartMenuItem.Enabled = true;
				socketStopMenuItem.Enabled = false;
				MessageBox.Show(ex2.Message);
			}
		}

		/// <summary>
		/// Stops the client connection, then sets the buttons from client.State. Only Open keeps
		/// Stop enabled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ClientSocketStopMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// A failed Stop still runs the readback, so a connection left Open keeps Stop
				// enabled and Start disabled.
				GlobalStatic.clientwebSocketServerManager.Stop();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				if (GlobalStatic.clientwebSocketServerManager.client != null)
				{
					if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Open)
					{
						clientsocketStartMenuItem.Enabled = false;
						clientsocketStopMenuItem.Enabled = true;
					}
					else
					{
						clientsocketStartMenuItem.Enabled = true;
						clientsocketStopMenuItem.Enabled = false;
					}
				}
				else
				{
					clientsocketStartMenuItem.Enabled = true;
					clientsocketStopMenuItem.Enabled = false;
				}
			}
			catch (Exception ex2)
			{
				clientsocketStartMenuItem.Enabled = true;
				clientsocketStopMenuItem.Enabled = false;
				MessageBox.Show(ex2.Message);
			}
		}

		/// <summary>
		/// Wires handlers, initial states, captions and menu layout in one pass. The whole body
		/// sits in a single outer try, so an exception in an unguarded step, such as the += lines
		/// or the caption writes, skips every later step, including the menu assembly at the end.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Set()
		{
			try
			{
				// Each handler is removed before it is added, each removal in its own try, so
				// repeated calls to Set leave one subscription per item. Removing a handler that
				// was never attached does nothing.
				try
				{
					registerMenuItem.Click -= RegisterMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					unRegisterMenuItem.Click -= UnRegisterMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					settingMenuItem.Click -= SettingMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					exitMenuItem.Click -= ExitMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					startMenuItem.Click -= StartMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					stopMenuItem.Click -= StopMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					autoStartMenuItem.Click -= AutoStartMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					serialStartMenuItem.Click -= SerialStartMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					serialStopMenuItem.Click -= SerialStopMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					serialAutoStartMenuItem.Click -= SerialAutoStartMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					socketStartMenuItem.Click -= SocketStartMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					socketStopMenuItem.Click -= SocketStopMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					socketAutoStartMenuItem.Click -= SocketAutoStartMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					clientsocketStartMenuItem.Click -= ClientSocketStartMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					clientsocketStopMenuItem.Click -= ClientSocketStopMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					clientsocketAutoStartMenuItem.Click -= ClientSocketAutoStartMenuItem_Click;
				}
				catch
				{
				}
				// With the two guarded lines below, sixteen items get one handler each. Caption,
				// status, version and parent items get none.
				autoStartMenuItem.Click += AutoStartMenuItem_Click;
				startMenuItem.Click += StartMenuItem_Click;
				stopMenuItem.Click += StopMenuItem_Click;
				serialAutoStartMenuItem.Click += SerialAutoStartMenuItem_Click;
				serialStartMenuItem.Click += SerialStartMenuItem_Click;
				serialStopMenuItem.Click += SerialStopMenuItem_Click;
				socketAutoStartMenuItem.Click += SocketAutoStartMenuItem_Click;
				socketStartMenuItem.Click += SocketStartMenuItem_Click;
				socketStopMenuItem.Click += SocketStopMenuItem_Click;
				clientsocketAutoStartMenuItem.Click += ClientSocketAutoStartMenuItem_Click;
				clientsocketStartMenuItem.Click += ClientSocketStartMenuItem_Click;
				clientsocketStopMenuItem.Click += ClientSocketStopMenuItem_Click;
				settingMenuItem.Click += SettingMenuItem_Click;
				exitMenuItem.Click += ExitMenuItem_Click;
				try
				{
					registerMenuItem.Click += RegisterMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					unRegisterMenuItem.Click += UnRegisterMenuItem_Click;
				}
				catch
				{
				}
				try
				{
					// RegisteredUser on FirstDialog's license control decides which of register
					// and unregister is enabled. If FirstDialog is null, the read throws, the
					// catch ignores it, and both items keep their current Enabled values, which
					// are true for a new MenuItem.
					if (GlobalStatic.FirstDialog.AxActiveLock1.RegisteredUser)
					{
						registerMenuItem.Enabled = false;
						unRegisterMenuItem.Enabled = true;
					}
					else
					{
						registerMenuItem.Enabled = true;
						unRegisterMenuItem.Enabled = false;
					}
				}
				catch
				{
				}
				try
				{
					// Serial comes first, then HTTP, the WebSocket server and the client. Each has
					// its own catch that falls back to Start enabled and Stop disabled, so one
					// failing service does not affect the others.
					if (MySerialCore.comSerial != null)
					{
						if (MySerialCore.comSerial.IsOpen)
						{
							serialStartMenuItem.Enabled = false;
							serialStopMenuItem.Enabled = true;
						}
						else
						{
							serialStartMenuItem.Enabled = true;
							serialStopMenuItem.Enabled = false;
						}
					}
					else
					{
						serialStartMenuItem.Enabled = true;
						serialStopMenuItem.Enabled = false;
					}
				}
				catch (Exception)
				{
					serialStartMenuItem.Enabled = true;
					serialStopMenuItem.Enabled = false;
				}
				// The check mark follows the flag.
				if (GlobalStatic.serialAutoStart)
				{
					serialAutoStartMenuItem.Checked = true;
				}
				else
				{
					serialAutoStartMenuItem.Checked = false;
				}
				try
				{
					if (MyHttpListener._listener != null)
					{
						if (MyHttpListener._listener.IsListening)
						{
							startMenuItem.Enabled = false;
							stopMenuItem.Enabled = true;
						}
						else
						{
							startMenuItem.Enabled = true;
							stopMenuItem.Enabled = false;
						}
					}
					else
					{
						startMenuItem.Enabled = true;
						stopMenuItem.Enabled = false;
					}
				}
				catch (Exception)
				{
					startMenuItem.Enabled = true;
					stopMenuItem.Enabled = false;
				}
				// The check mark is set from the flag rather than from the file, so whatever
				// loaded GlobalStatic.autoStart decides the initial mark.
				if (GlobalStatic.autoStart)
				{
					autoStartMenuItem.Checked = true;
				}
				else
				{
					autoStartMenuItem.Checked = false;
				}
				try
				{
					if (GlobalStatic.webSocketServerManager.server != null)
					{
						if (GlobalStatic.webSocketServerManager.IsRunning)
						{
							socketStartMenuItem.Enabled = false;
							socketStopMenuItem.Enabled = true;
						}
						else
						{
							socketStartMenuItem.Enabled = true;
							socketStopMenuItem.Enabled = false;
						}
					}
					else
					{
						socketStartMenuItem.Enabled = true;
						socketStopMenuItem.Enabled = false;
					}
				}
				catch (Exception)
				{
					socketStartMenuItem.Enabled = true;
					socketStopMenuItem.Enabled = false;
				}
				if (GlobalStatic.socketAutoStart)
				{
					socketAutoStartMenuItem.Checked = true;
				}
				else
				{
					socketAutoStartMenuItem.Checked = false;
				}
				try
				{
					if (GlobalStatic.clientwebSocketServerManager.client != null)
					{
						// Only WebSocketState.Open counts as running, so Start stays available
						// during Connecting and Closing.
						if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Open)
						{
							clientsocketStartMenuItem.Enabled = false;
							clientsocketStopMenuItem.Enabled = true;
						}
						else
						{
							clientsocketStartMenuItem.Enabled = true;
							clientsocketStopMenuItem.Enabled = false;
						}
					}
					else
					{
						clientsocketStartMenuItem.Enabled = true;
						clientsocketStopMenuItem.Enabled = false;
					}
				}
				catch (Exception)
				{
					clientsocketStartMenuItem.Enabled = true;
					clientsocketStopMenuItem.Enabled = false;
				}
				if (GlobalStatic.clientsocketAutoStart)
				{
					clientsocketAutoStartMenuItem.Checked = true;
				}
				else
				{
					clientsocketAutoStartMenuItem.Checked = false;
				}
				// Maps client.State to a status caption. None and any unlisted state share the
				// same caption. A null client leaves the previous text in place.
				try
				{
					if (GlobalStatic.clientwebSocketServerManager.client != null)
					{
						if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Open)
						{
							clientsocketStatusMenuItem.Text = "客户端WebSocket已经连接";
						}
						else if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.None)
						{
							clientsocketStatusMenuItem.Text = "客户端WebSocket未知错误";
						}
						else if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Connecting)
						{
							clientsocketStatusMenuItem.Text = "客户端WebSocket已经在连接";
						}
						else if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Closing)
						{
							clientsocketStatusMenuItem.Text = "客户端WebSocket连接正在关闭";
						}
						else if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Closed)
						{
							clientsocketStatusMenuItem.Text = "客户端WebSocket已经关闭";
						}
						else
						{
							clientsocketStatusMenuItem.Text = "客户端WebSocket未知错误";
						}
					}
				}
				catch
				{
				}
				// Info captions are rewritten from GlobalStatic here, so values changed after the
				// static constructor ran appear. Enabled false turns each one into a read-only
				// label.
				listenerPortMenuItem.Text = GlobalStatic.port.ToString();
				listenerPortMenuItem.Enabled = false;
				// socketPort and clientsocketPort go straight into Text, unlike port, which is
				// converted with ToString.
				socketListenerPortMenuItem.Text = GlobalStatic.socketPort;
				socketListenerPortMenuItem.Enabled = false;
				clientsocketListenerPortMenuItem.Text = GlobalStatic.clientsocketPort;
				clientsocketListenerPortMenuItem.Enabled = false;
				serialListenerPortMenuItem.Text = "串口端口：COM" + GlobalStatic.comPort;
				serialListenerPortMenuItem.Enabled = false;
				serialBaudrateMenuItem.Text = "波特率：" + GlobalStatic.baudrate;
				serialBaudrateMenuItem.Enabled = false;
				serialParityMenuItem.Text = "奇偶校验：" + GlobalStatic.parity;
				serialParityMenuItem.Enabled = false;
				serialDatabitsMenuItem.Text = "数据位：" + GlobalStatic.dataBits;
				serialDatabitsMenuItem.Enabled = false;
				serialStopBitsMenuItem.Text = "停止位：" + GlobalStatic.stopBits;
				serialStopBitsMenuItem.Enabled = false;
				serialSeparatorMenuItem.Text = "分隔符：" + GlobalStatic.separator;
				serialSeparatorMenuItem.Enabled = false;
				versionMenuItem.Enabled = false;
				// Assembly order is display order. The serial submenu lists six captions, then
				// autostart, Start and Stop.
				serialPortMenuItem.MenuItems.Add(serialListenerPortMenuItem);
				serialPortMenuItem.MenuItems.Add(serialBaudrateMenuItem);
				serialPortMenuItem.MenuItems.Add(serialParityMenuItem);
				serialPortMenuItem.MenuItems.Add(serialDatabitsMenuItem);
				serialPortMenuItem.MenuItems.Add(serialStopBitsMenuItem);
				serialPortMenuItem.MenuItems.Add(serialSeparatorMenuItem);
				serialPortMenuItem.MenuItems.Add(serialAutoStartMenuItem);
				serialPortMenuItem.MenuItems.Add(serialStartMenuItem);
				serialPortMenuItem.MenuItems.Add(serialStopMenuItem);
				socketPortMenuItem.MenuItems.Add(socketListenerPortMenuItem);
				socketPortMenuItem.MenuItems.Add(socketAutoStartMenuItem);
				socketPortMenuItem.MenuItems.Add(socketStartMenuItem);
				socketPortMenuItem.MenuItems.Add(socketStopMenuItem);
				clientsocketPortMenuItem.MenuItems.Add(clientsocketListenerPortMenuItem);
				// The status item sits second in the client submenu, right under the port caption.
				clientsocketPortMenuItem.MenuItems.Add(clientsocketStatusMenuItem);
				clientsocketPortMenuItem.MenuItems.Add(clientsocketAutoStartMenuItem);
				clientsocketPortMenuItem.MenuItems.Add(clientsocketStartMenuItem);
				clientsocketPortMenuItem.MenuItems.Add(clientsocketStopMenuItem);
				portMenuItem.MenuItems.Add(listenerPortMenuItem);
				portMenuItem.MenuItems.Add(autoStartMenuItem);
				portMenuItem.MenuItems.Add(startMenuItem);
				portMenuItem.MenuItems.Add(stopMenuItem);
				// productMenuItem receives register, unregister and the version caption in that
				// order.
				productMenuItem.MenuItems.Add(registerMenuItem);
				productMenuItem.MenuItems.Add(unRegisterMenuItem);
				productMenuItem.MenuItems.Add(versionMenuItem);
				// Top-level order is productMenuItem, settingMenuItem, the HTTP, WebSocket server,
				// client WebSocket and serial submenus, and exitMenuItem last.
				contextMenu.MenuItems.Add(productMenuItem);
				contextMenu.MenuItems.Add(settingMenuItem);
				contextMenu.MenuItems.Add(portMenuItem);
				contextMenu.MenuItems.Add(socketPortMenuItem);
				contextMenu.MenuItems.Add(clientsocketPortMenuItem);
				contextMenu.MenuItems.Add(serialPortMenuItem);
				contextMenu.MenuItems.Add(exitMenuItem);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Re-reads registration, service and autostart state into the existing items without
		/// touching captions, handlers or layout. The first try covers serial and HTTP together,
		/// while registration, server, client and status each have their own try, so a failure in
		/// one still lets the later ones run.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RefreshItems()
		{
			try
			{
				try
				{
					if (MySerialCore.comSerial != null)
					{
						if (MySerialCore.comSerial.IsOpen)
						{
							serialStartMenuItem.Enabled = false;
							serialStopMenuItem.Enabled = true;
						}
						else
						{
							serialStartMenuItem.Enabled = true;
							serialStopMenuItem.Enabled = false;
						}
					}
					else
					{
						serialStartMenuItem.Enabled = true;
						serialStopMenuItem.Enabled = false;
					}
				}
				catch (Exception)
				{
					serialStartMenuItem.Enabled = true;
					serialStopMenuItem.Enabled = false;
				}
				// The serial mark follows the flag in memory, not the config file on disk.
				if (GlobalStatic.serialAutoStart)
				{
					serialAutoStartMenuItem.Checked = true;
				}
				else
				{
					serialAutoStartMenuItem.Checked = false;
				}
				try
				{
					if (MyHttpListener._listener != null)
					{
						if (MyHttpListener._listener.IsListening)
						{
							startMenuItem.Enabled = false;
							stopMenuItem.Enabled = true;
						}
						else
						{
							startMenuItem.Enabled = true;
							stopMenuItem.Enabled = false;
						}
					}
					else
					{
						startMenuItem.Enabled = true;
						stopMenuItem.Enabled = false;
					}
				}
				catch (Exception)
				{
					startMenuItem.Enabled = true;
					stopMenuItem.Enabled = false;
				}
				if (GlobalStatic.autoStart)
				{
					autoStartMenuItem.Checked = true;
				}
				else
				{
					autoStartMenuItem.Checked = false;
				}
			}
			catch
			{
			}
			try
			{
				// A null FirstDialog throws here and leaves both registration items as they were.
				if (GlobalStatic.FirstDialog.AxActiveLock1.RegisteredUser)
				{
					registerMenuItem.Enabled = false;
					unRegisterMenuItem.Enabled = true;
				}
				else
				{
					registerMenuItem.Enabled = true;
					unRegisterMenuItem.Enabled = false;
				}
			}
			catch
			{
			}
			try
			{
				// Same null-then-IsRunning order as in Set, so a null server reads as stopped.
				if (GlobalStatic.webSocketServerManager.server != null)
				{
					if (GlobalStatic.webSocketServerManager.IsRunning)
					{
						socketStartMenuItem.Enabled = false;
						socketStopMenuItem.Enabled = true;
					}
					else
					{
						socketStartMenuItem.Enabled = true;
						socketStopMenuItem.Enabled = false;
					}
				}
				else
				{
					socketStartMenuItem.Enabled = true;
					socketStopMenuItem.Enabled = false;
				}
			}
			catch (Exception)
			{
				socketStartMenuItem.Enabled = true;
				socketStopMenuItem.Enabled = false;
			}
			try
			{
				if (GlobalStatic.socketAutoStart)
				{
					socketAutoStartMenuItem.Checked = true;
				}
				else
				{
					socketAutoStartMenuItem.Checked = false;
				}
			}
			catch
			{
			}
			try
			{
				// The client readback matches Set: null client or any state but Open gives Start
				// enabled.
				if (GlobalStatic.clientwebSocketServerManager.client != null)
				{
					if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Open)
					{
						clientsocketStartMenuItem.Enabled = false;
						clientsocketStopMenuItem.Enabled = true;
					}
					else
					{
						clientsocketStartMenuItem.Enabled = true;
						clientsocketStopMenuItem.Enabled = false;
					}
				}
				else
				{
					clientsocketStartMenuItem.Enabled = true;
					clientsocketStopMenuItem.Enabled = false;
				}
			}
			catch (Exception)
			{
				clientsocketStartMenuItem.Enabled = true;
				clientsocketStopMenuItem.Enabled = false;
			}
			try
			{
				if (GlobalStatic.clientsocketAutoStart)
				{
					clientsocketAutoStartMenuItem.Checked = true;
				}
				else
				{
					clientsocketAutoStartMenuItem.Checked = false;
				}
			}
			catch
			{
			}
			try
			{
				// client.State is read again for each branch, so a state change between two reads
				// can land on a later branch than the state at the first read.
				if (GlobalStatic.clientwebSocketServerManager.client != null)
				{
					if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Open)
					{
						clientsocketStatusMenuItem.Text = "客户端WebSocket已经连接";
					}
					else if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.None)
					{
						clientsocketStatusMenuItem.Text = "客户端WebSocket未知错误";
					}
					else if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Connecting)
					{
						clientsocketStatusMenuItem.Text = "客户端WebSocket已经在连接";
					}
					else if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Closing)
					{
						clientsocketStatusMenuItem.Text = "客户端WebSocket连接正在关闭";
					}
					else if (GlobalStatic.clientwebSocketServerManager.client.State == WebSocketState.Closed)
					{
						clientsocketStatusMenuItem.Text = "客户端WebSocket已经关闭";
					}
					else
					{
						clientsocketStatusMenuItem.Text = "客户端WebSocket未知错误";
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// All members are static. This constructor does nothing, and instances hold no state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MyMenu()
		{
		}

		/// <summary>
		/// Runs once, before the first access to any MyMenu member, so captions built from
		/// GlobalStatic reflect its values at that moment. Set later rewrites the port and serial
		/// captions; the version caption keeps its first value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static MyMenu()
		{
			registerMenuItem = new MenuItem("注册");
			unRegisterMenuItem = new MenuItem("解除注册");
			contextMenu = new ContextMenu();
			portMenuItem = new MenuItem("HTTP端口");
			socketPortMenuItem = new MenuItem("WebSocket端口");
			clientsocketPortMenuItem = new MenuItem("客户端WebSocket端口");
			serialPortMenuItem = new MenuItem("串口");
			settingMenuItem = new MenuItem("设置");
			productMenuItem = new MenuItem("关于");
			versionMenuItem = new MenuItem(Application.ProductVersion);
			exitMenuItem = new MenuItem("退出");
			// Port captions are read here and again in Set. RefreshItems does not update them.
			listenerPortMenuItem = new MenuItem(GlobalStatic.port.ToString());
			autoStartMenuItem = new MenuItem("自动启动");
			startMenuItem = new MenuItem("启动");
			stopMenuItem = new MenuItem("停止");
			socketListenerPortMenuItem = new MenuItem(GlobalStatic.socketPort);
			socketAutoStartMenuItem = new MenuItem("自动启动");
			socketStartMenuItem = new MenuItem("启动");
			socketStopMenuItem = new MenuItem("停止");
			clientsocketListenerPortMenuItem = new MenuItem(GlobalStatic.clientsocketPort);
			clientsocketAutoStartMenuItem = new MenuItem("自动启动");
			clientsocketStartMenuItem = new MenuItem("启动");
			clientsocketStopMenuItem = new MenuItem("停止");
			// Placeholder text. Set and RefreshItems replace it with the client connection state, but
			// only while client is not null.
			clientsocketStatusMenuItem = new MenuItem("状态");
			// Each serial caption joins a fixed label with the GlobalStatic value. For example, a
			// comPort of 3 gives a caption ending in COM3.
			serialListenerPortMenuItem = new MenuItem("串口端口：COM" + GlobalStatic.comPort);
			serialBaudrateMenuItem = new MenuItem("波特率：" + GlobalStatic.baudrate);
			serialParityMenuItem = new MenuItem("奇偶校验：" + GlobalStatic.parity);
			serialDatabitsMenuItem = new MenuItem("数据位：" + GlobalStatic.dataBits);
			serialStopBitsMenuItem = new MenuItem("停止位：" + GlobalStatic.stopBits);
			serialSeparatorMenuItem = new MenuItem("分隔符：" + GlobalStatic.separator);
			serialAutoStartMenuItem = new MenuItem("自动启动");
			serialStartMenuItem = new MenuItem("启动");
			serialStopMenuItem = new MenuItem("停止");
		}
	}
}
