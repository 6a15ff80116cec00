/*
 * Loads the current values into one text box per setting, copies the latest scale reading onto a
 * label from a background thread every half second, and lets the user turn the logon entry on or
 * off. settingFiles, settingCaptions and the values array in Form1_Load are matched by index, so
 * all three must keep the same order and length. Saving stops at the first file that fails to
 * write and shows the exception message, and ReadParam then does not run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace WeightScale
{
	/// <summary>
	/// The settings window. Each box holds a setting that GlobalStatic.ReadParam reads from its own
	/// file; saving writes every box back to its file and reads them again, so each service takes
	/// the new value at its next start.
	/// </summary>
	public class Form1 : Form
	{
		/// <summary>
		/// Entry i names the file behind settingBoxes[i]; InitializeComponent sizes settingBoxes
		/// from this array's length.
		/// </summary>
		private static readonly string[] settingFiles = { "port.config", "socketPort.config", "clientsocketPort.config", "ComPort.config", "vid.config", "baudrate.config", "databits.config", "parity.config", "stopbits.config", "separator.config" };

		private static readonly string[] settingCaptions = { "HTTP端口", "WebSocket端口", "客户端WebSocket端口", "串口端口", "设备ID", "波特率", "数据位", "奇偶校验", "停止位", "分隔符" };

		public Thread weightThread;

		internal TextBox[] settingBoxes;

		internal Label lblweight;

		internal CheckBox chklogon;

		internal Button cmdsave;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Form1()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Form1_Load(object sender, EventArgs e)
		{
			// The order here must match settingFiles, since values[i] fills settingBoxes[i];
			// numbers and enums are shown with ToString, so a parity of Even shows as "Even".
			string[] values = { GlobalStatic.port.ToString(), GlobalStatic.socketPort, GlobalStatic.clientsocketPort, GlobalStatic.comPort, GlobalStatic.vid, GlobalStatic.baudrate.ToString(), GlobalStatic.dataBits.ToString(), GlobalStatic.parity.ToString(), GlobalStatic.stopBits.ToString(), GlobalStatic.separator };
			for (int i = 0; i < settingBoxes.Length; i++)
			{
				settingBoxes[i].Text = values[i];
			}
			// The handler is attached once the box shows the entry's state, so only the user's
			// change enables or disables the logon entry.
			chklogon.Checked = Program.CheckEnableScheduledTask();
			chklogon.CheckedChanged += chklogon_CheckedChanged;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Form1_Shown(object sender, EventArgs e)
		{
			// Started in Shown rather than Load so the window handle exists before the first
			// BeginInvoke.
			weightThread = new Thread(ShowWeight);
			weightThread.IsBackground = true;
			weightThread.Start();
		}

		/// <summary>
		/// Shows the latest reading, on the form's thread, until the window is closed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowWeight()
		{
			try
			{
				while (!IsDisposed)
				{
					// BeginInvoke queues the label update on the UI thread, since a control may
					// only be touched there.
					BeginInvoke(new MethodInvoker(() => lblweight.Text = GlobalStatic.readserialdata));
					Thread.Sleep(500);
				}
			}
			catch
			{
				// the window was closed, or the thread aborted
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void chklogon_CheckedChanged(object sender, EventArgs e)
		{
			if (chklogon.Checked)
			{
				Program.EnableScheduledTask(true);
			}
			else
			{
				Program.DisableScheduledTask(true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void cmdsave_Click(object sender, EventArgs e)
		{
			try
			{
				for (int i = 0; i < settingBoxes.Length; i++)
				{
					// The box text is written as typed, without trimming; parsing it is left to
					// ReadParam.
					File.WriteAllText(Application.StartupPath + "\\" + settingFiles[i], settingBoxes[i].Text);
				}
				GlobalStatic.ReadParam();
			}
			catch (Exception ex)
			{
				// A failed write stops the loop, so earlier files keep their new text while later
				// files and the in-memory settings stay as they were.
				MessageBox.Show(ex.Message);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.settingBoxes = new System.Windows.Forms.TextBox[settingFiles.Length];
			this.lblweight = new System.Windows.Forms.Label();
			this.chklogon = new System.Windows.Forms.CheckBox();
			this.cmdsave = new System.Windows.Forms.Button();
			base.SuspendLayout();
			for (int i = 0; i < settingFiles.Length; i++)
			{
				System.Windows.Forms.Label label = new System.Windows.Forms.Label();
				label.Location = new System.Drawing.Point(12, 15 + 26 * i);
				label.Size = new System.Drawing.Size(130, 20);
				label.Text = settingCaptions[i];
				this.settingBoxes[i] = new System.Windows.Forms.TextBox();
				this.settingBoxes[i].Location = new System.Drawing.Point(150, 12 + 26 * i);
				this.settingBoxes[i].Size = new System.Drawing.Size(200, 20);
				this.settingBoxes[i].TabIndex = i;
				base.Controls.Add(label);
				base.Controls.Add(this.settingBoxes[i]);
			}
			this.lblweight.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblweight.ForeColor = System.Drawing.Color.Blue;
			this.lblweight.Location = new System.Drawing.Point(12, 276);
			this.lblweight.Name = "lblweight";
			this.lblweight.Size = new System.Drawing.Size(338, 32);
			this.lblweight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chklogon.Location = new System.Drawing.Point(12, 318);
			this.chklogon.Name = "chklogon";
			this.chklogon.Size = new System.Drawing.Size(200, 24);
			this.chklogon.TabIndex = 10;
			this.chklogon.Text = "登录时自动启动";
			this.cmdsave.Location = new System.Drawing.Point(275, 318);
			this.cmdsave.Name = "cmdsave";
			this.cmdsave.Size = new System.Drawing.Size(75, 23);
			this.cmdsave.TabIndex = 11;
			this.cmdsave.Text = "保存";
			this.cmdsave.Click += new System.EventHandler(cmdsave_Click);
			base.ClientSize = new System.Drawing.Size(362, 354);
			base.Controls.Add(this.lblweight);
			base.Controls.Add(this.chklogon);
			base.Controls.Add(this.cmdsave);
			base.Name = "Form1";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "设置";
			base.Load += Form1_Load;
			base.Shown += Form1_Shown;
			base.ResumeLayout(false);
		}
	}
}
