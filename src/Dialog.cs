/*
 * Shows a licensing dialog built around an ActiveLock control, with read-only boxes for the
 * machine's hardware and Windows identifiers. On load it fills those boxes from WMI queries and
 * network adapters, then shows the control's run counter and used-day count. Each identifier
 * lookup catches its own errors and falls back to an empty or table-supplied string, so one
 * failing source never blocks the others. When registration succeeds, the handler shuts down
 * app-wide services held in GlobalStatic, each step guarded on its own. The register button hands
 * off to a reused second dialog.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Axactivelock1884;

namespace WeightScale
{
	public class Dialog : Form
	{
		private int counter;

		/// <summary>
		/// Created in the constructor before InitializeComponent, so it exists by the time
		/// Dialog_Load shows it.
		/// </summary>
		private WaitFormFunc waitForm;

		internal Label lblusedtimes;

		internal Label Label2;

		internal Label Label1;

		internal Label lbluseddays;

		internal Button cmdcancel;

		internal Button cmdregister;

		private IContainer components;

		public AxActiveLock AxActiveLock1;

		private TextBox textBox1;

		private TextBox textBox2;

		internal Button button1;

		private TextBox textBox3;

		private Label label3;

		private Label label4;

		private Label label5;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Dialog()
		{
			waitForm = new WaitFormFunc();
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetHardDiskSerialNumber()
		{
			try
			{
				// Only the first object the query returns is used; if its property is null,
				// ToString throws, the empty catch swallows it, and "" is returned.
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(ResourceHelper.StringTable.GetString(132));
				foreach (ManagementBaseObject current in managementObjectSearcher.Get())
				{
					return ((ManagementObject)current)[ResourceHelper.StringTable.GetString(194)].ToString();
				}
			}
			catch
			{
			}
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetWindowsProductKey()
		{
			string text = string.Empty;
			try
			{
				using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(ResourceHelper.StringTable.GetString(222)))
				{
					foreach (ManagementBaseObject item in managementObjectSearcher.Get())
					{
						// Stops at the first non-empty value. If every object yields null, text
						// ends as null, and a caller's ToString() on it throws inside that
						// caller's own try.
						text = ((ManagementObject)item)[ResourceHelper.StringTable.GetString(302)]?.ToString();
						if (!string.IsNullOrEmpty(text))
						{
							break;
						}
					}
				}
			}
			catch
			{
			}
			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetMacAddress()
		{
			string result = string.Empty;
			try
			{
				// Starts at -1 so any adapter reporting zero or more speed can win. The fastest
				// adapter whose address string has at least 12 characters is kept, and ties keep
				// the earlier one. For example, with adapters at 100000000 and 1000000000, the
				// second is returned.
				long num = -1L;
				System.Net.NetworkInformation.NetworkInterface[] allNetworkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
				foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in allNetworkInterfaces)
				{
					string text = networkInterface.GetPhysicalAddress().ToString();
					if (networkInterface.Speed > num && !string.IsNullOrEmpty(text) && text.Length >= 12)
					{
						num = networkInterface.Speed;
						result = text;
					}
				}
			}
			catch
			{
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetProcessorId()
		{
			try
			{
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(ResourceHelper.StringTable.GetString(330));
				foreach (ManagementBaseObject current in managementObjectSearcher.Get())
				{
					return ((ManagementObject)current)[ResourceHelper.StringTable.GetString(392)].ToString();
				}
				// The same fallback string is returned when the query yields nothing and when it
				// throws, so callers cannot tell the two apart.
				return ResourceHelper.StringTable.GetString(418);
			}
			catch
			{
				return ResourceHelper.StringTable.GetString(418);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetMotherboardId()
		{
			try
			{
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(ResourceHelper.StringTable.GetString(466));
				foreach (ManagementBaseObject current in managementObjectSearcher.Get())
				{
					return ((ManagementObject)current)[ResourceHelper.StringTable.GetString(194)].ToString();
				}
				return ResourceHelper.StringTable.GetString(528);
			}
			catch
			{
				return ResourceHelper.StringTable.GetString(528);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetSystemUuid()
		{
			try
			{
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(ResourceHelper.StringTable.GetString(580));
				foreach (ManagementBaseObject current in managementObjectSearcher.Get())
				{
					return ((ManagementObject)current)[ResourceHelper.StringTable.GetString(666)].ToString();
				}
				return ResourceHelper.StringTable.GetString(678);
			}
			catch
			{
				return ResourceHelper.StringTable.GetString(678);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Dialog_Load(object sender, EventArgs e)
		{
			// Each identifier lookup sits in its own try, so a failure leaves only that box
			// unchanged. The control reads share the outer try, so an exception there skips both
			// labels.
			try
			{
				try
				{
					waitForm.Show(this);
				}
				catch
				{
				}
				try
				{
					textBox1.Text = GetHardDiskSerialNumber().ToString().Trim();
				}
				catch
				{
				}
				try
				{
					textBox2.Text = GetWindowsProductKey().ToString().Trim();
				}
				catch
				{
				}
				try
				{
					textBox3.Text = ResourceHelper.StringTable.GetString(724) + GetMacAddress().ToString().Trim() + ResourceHelper.StringTable.GetString(758) + GetProcessorId() + ResourceHelper.StringTable.GetString(794) + GetMotherboardId() + ResourceHelper.StringTable.GetString(834) + GetSystemUuid();
				}
				catch
				{
				}
				counter = AxActiveLock1.Counter;
				// Warns when the control's recorded last run lies after the current clock, but
				// loading still continues.
				if (AxActiveLock1.LastRunDate > DateTime.Now)
				{
					MessageBox.Show(ResourceHelper.StringTable.GetString(868));
				}
				lblusedtimes.Text = ResourceHelper.StringTable.GetString(1014) + counter + ResourceHelper.StringTable.GetString(1026);
				lbluseddays.Text = ResourceHelper.StringTable.GetString(1044) + AxActiveLock1.UsedDays + ResourceHelper.StringTable.GetString(1068);
			}
			catch
			{
			}
			try
			{
				// Closed outside the outer try, so the wait form goes away even if filling the
				// dialog failed.
				waitForm.Close();
			}
			catch
			{
			}
			try
			{
				// Waits half a second after the wait form closes, then restores and shows this
				// form.
				Thread.Sleep(500);
				base.WindowState = FormWindowState.Normal;
				Show();
			}
			catch
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AxActiveLock1_Registration(object sender, __ActiveLock_RegistrationEvent e)
		{
			// On success, app-wide background services are stopped in a fixed order: weight
			// thread, HTTP listener, serial port, client WebSocket server, WebSocket server. Each
			// stop has its own try, so one failure does not prevent the later ones.
			if (e.wasSuccessful)
			{
				MessageBox.Show(ResourceHelper.StringTable.GetString(1086), ResourceHelper.StringTable.GetString(1182), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				try
				{
					if (GlobalStatic.form1.weightThread != null)
					{
						GlobalStatic.form1.weightThread.Abort();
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
					GlobalStatic.myHttpListener.Stop(false);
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
					GlobalStatic.clientwebSocketServerManager.Stop();
				}
				catch (ThreadAbortException)
				{
				}
				catch
				{
				}
				try
				{
					GlobalStatic.webSocketServerManager.Stop();
				}
				catch (ThreadAbortException)
				{
				}
				catch
				{
				}
			}
			else
			{
				MessageBox.Show(ResourceHelper.StringTable.GetString(1206), ResourceHelper.StringTable.GetString(1254), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void cmdcancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void cmdregister_Click(object sender, EventArgs e)
		{
			try
			{
				// The shared second dialog is rebuilt when it has never been made or was already
				// disposed; otherwise the live instance is shown again.
				if (GlobalStatic.SecondDialog == null)
				{
					GlobalStatic.SecondDialog = new Dialog1();
				}
				if (GlobalStatic.SecondDialog.IsDisposed)
				{
					GlobalStatic.SecondDialog = new Dialog1();
				}
				GlobalStatic.SecondDialog.Show();
			}
			catch
			{
			}
			// Runs whether or not showing the second dialog failed.
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Label2_Click(object sender, EventArgs e)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void button1_Click(object sender, EventArgs e)
		{
			// Repeats the identifier refresh from Dialog_Load without touching the control or the
			// wait form.
			try
			{
				textBox1.Text = GetHardDiskSerialNumber().ToString().Trim();
			}
			catch
			{
			}
			try
			{
				textBox2.Text = GetWindowsProductKey().ToString().Trim();
			}
			catch
			{
			}
			try
			{
				textBox3.Text = ResourceHelper.StringTable.GetString(724) + GetMacAddress().ToString().Trim() + ResourceHelper.StringTable.GetString(758) + GetProcessorId() + ResourceHelper.StringTable.GetString(794) + GetMotherboardId() + ResourceHelper.StringTable.GetString(834) + GetSystemUuid();
			}
			catch
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The ActiveX control's BeginInit/EndInit bracket all its property setup,
		/// including OcxState loaded from the form's resources. The Load event is hooked here, so
		/// Dialog_Load runs only on a form built by this method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(Dialog));
			this.lblusedtimes = new System.Windows.Forms.Label();
			this.Label2 = new System.Windows.Forms.Label();
			this.Label1 = new System.Windows.Forms.Label();
			this.lbluseddays = new System.Windows.Forms.Label();
			this.cmdcancel = new System.Windows.Forms.Button();
			this.cmdregister = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.AxActiveLock1 = new AxActiveLock();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.AxActiveLock1.BeginInit();
			base.SuspendLayout();
			this.lblusedtimes.Font = new System.Drawing.Font(ResourceHelper.StringTable.GetString(1276), 11.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblusedtimes.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
			this.lblusedtimes.Location = new System.Drawing.Point(105, 97);
			this.lblusedtimes.Name = ResourceHelper.StringTable.GetString(1320);
			this.lblusedtimes.Size = new System.Drawing.Size(232, 23);
			this.lblusedtimes.TabIndex = 86;
			this.lblusedtimes.Text = ResourceHelper.StringTable.GetString(1348);
			this.lblusedtimes.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.Label2.AutoSize = true;
			this.Label2.Font = new System.Drawing.Font(ResourceHelper.StringTable.GetString(1276), 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.Label2.Location = new System.Drawing.Point(18, 41);
			this.Label2.Name = ResourceHelper.StringTable.GetString(1380);
			this.Label2.Size = new System.Drawing.Size(270, 15);
			this.Label2.TabIndex = 79;
			this.Label2.Text = ResourceHelper.StringTable.GetString(1396);
			this.Label2.Click += new System.EventHandler(Label2_Click);
			this.Label1.Font = new System.Drawing.Font(ResourceHelper.StringTable.GetString(1276), 15.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.Label1.ForeColor = System.Drawing.Color.Blue;
			this.Label1.Location = new System.Drawing.Point(121, 9);
			this.Label1.Name = ResourceHelper.StringTable.GetString(1494);
			this.Label1.Size = new System.Drawing.Size(198, 32);
			this.Label1.TabIndex = 78;
			this.Label1.Text = ResourceHelper.StringTable.GetString(1510);
			this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lbluseddays.Font = new System.Drawing.Font(ResourceHelper.StringTable.GetString(1276), 11.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lbluseddays.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
			this.lbluseddays.Location = new System.Drawing.Point(105, 65);
			this.lbluseddays.Name = ResourceHelper.StringTable.GetString(1538);
			this.lbluseddays.Size = new System.Drawing.Size(232, 23);
			this.lbluseddays.TabIndex = 77;
			this.lbluseddays.Text = ResourceHelper.StringTable.GetString(1564);
			this.lbluseddays.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cmdcancel.Font = new System.Drawing.Font(ResourceHelper.StringTable.GetString(1276), 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.cmdcancel.Location = new System.Drawing.Point(189, 215);
			this.cmdcancel.Name = ResourceHelper.StringTable.GetString(1606);
			this.cmdcancel.Size = new System.Drawing.Size(75, 23);
			this.cmdcancel.TabIndex = 5;
			this.cmdcancel.Text = ResourceHelper.StringTable.GetString(1628);
			this.cmdcancel.Click += new System.EventHandler(cmdcancel_Click);
			this.cmdregister.Font = new System.Drawing.Font(ResourceHelper.StringTable.GetString(1276), 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.cmdregister.Location = new System.Drawing.Point(102, 215);
			this.cmdregister.Name = ResourceHelper.StringTable.GetString(1644);
			this.cmdregister.Size = new System.Drawing.Size(75, 23);
			this.cmdregister.TabIndex = 4;
			this.cmdregister.Text = ResourceHelper.StringTable.GetString(1670);
			this.cmdregister.Click += new System.EventHandler(cmdregister_Click);
			this.textBox1.Location = new System.Drawing.Point(136, 137);
			this.textBox1.Name = ResourceHelper.StringTable.GetString(1690);
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(162, 20);
			this.textBox1.TabIndex = 0;
			this.textBox2.Location = new System.Drawing.Point(136, 163);
			this.textBox2.Name = ResourceHelper.StringTable.GetString(1710);
			this.textBox2.ReadOnly = true;
			this.textBox2.Size = new System.Drawing.Size(162, 20);
			this.textBox2.TabIndex = 1;
			this.button1.Font = new System.Drawing.Font(ResourceHelper.StringTable.GetString(1276), 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.button1.Location = new System.Drawing.Point(21, 215);
			this.button1.Name = ResourceHelper.StringTable.GetString(1730);
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = ResourceHelper.StringTable.GetString(1748);
			this.button1.Click += new System.EventHandler(button1_Click);
			this.AxActiveLock1.Enabled = true;
			this.AxActiveLock1.Location = new System.Drawing.Point(279, 215);
			this.AxActiveLock1.Name = ResourceHelper.StringTable.GetString(1766);
			this.AxActiveLock1.OcxState = (System.Windows.Forms.AxHost.State)componentResourceManager.GetObject(ResourceHelper.StringTable.GetString(1796));
			this.AxActiveLock1.Size = new System.Drawing.Size(32, 31);
			this.AxActiveLock1.TabIndex = 87;
			this.AxActiveLock1.Registration += AxActiveLock1_Registration;
			this.textBox3.Location = new System.Drawing.Point(136, 189);
			this.textBox3.Name = ResourceHelper.StringTable.GetString(1844);
			this.textBox3.ReadOnly = true;
			this.textBox3.Size = new System.Drawing.Size(162, 20);
			this.textBox3.TabIndex = 2;
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(21, 137);
			this.label3.Name = ResourceHelper.StringTable.GetString(1864);
			this.label3.Size = new System.Drawing.Size(114, 13);
			this.label3.TabIndex = 88;
			this.label3.Text = ResourceHelper.StringTable.GetString(1880);
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(21, 166);
			this.label4.Name = ResourceHelper.StringTable.GetString(1924);
			this.label4.Size = new System.Drawing.Size(106, 13);
			this.label4.TabIndex = 89;
			this.label4.Text = ResourceHelper.StringTable.GetString(1940);
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(21, 196);
			this.label5.Name = ResourceHelper.StringTable.GetString(1978);
			this.label5.Size = new System.Drawing.Size(68, 13);
			this.label5.TabIndex = 90;
			this.label5.Text = ResourceHelper.StringTable.GetString(1994);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			base.ClientSize = new System.Drawing.Size(370, 279);
			base.Controls.Add(this.label5);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.textBox3);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.textBox2);
			base.Controls.Add(this.textBox1);
			base.Controls.Add(this.AxActiveLock1);
			base.Controls.Add(this.lblusedtimes);
			base.Controls.Add(this.Label2);
			base.Controls.Add(this.Label1);
			base.Controls.Add(this.lbluseddays);
			base.Controls.Add(this.cmdcancel);
			base.Controls.Add(this.cmdregister);
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject(ResourceHelper.StringTable.GetString(2024));
			base.Name = ResourceHelper.StringTable.GetString(2048);
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = ResourceHelper.StringTable.GetString(2064);
			base.Load += Dialog_Load;
			this.AxActiveLock1.EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
