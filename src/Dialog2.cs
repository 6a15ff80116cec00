/*
 * A single button asks the licence control on GlobalStatic.FirstDialog to unregister and then
 * closes the form; an exception from that call is swallowed, so the form closes whether or not the
 * call succeeded.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WeightScale
{
	/// <summary>
	/// The unregister form from the About menu.
	/// </summary>
	public class Dialog2 : Form
	{
		internal Button cmdunregister;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Dialog2()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void cmdunregister_Click(object sender, System.EventArgs e)
		{
			try
			{
				GlobalStatic.FirstDialog.AxActiveLock1.Unregister();
			}
			catch
			{
			}
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.cmdunregister = new System.Windows.Forms.Button();
			base.SuspendLayout();
			this.cmdunregister.Location = new System.Drawing.Point(60, 20);
			this.cmdunregister.Name = "cmdunregister";
			this.cmdunregister.Size = new System.Drawing.Size(100, 23);
			this.cmdunregister.TabIndex = 0;
			this.cmdunregister.Text = "解除注册";
			this.cmdunregister.Click += new System.EventHandler(cmdunregister_Click);
			base.ClientSize = new System.Drawing.Size(220, 63);
			base.Controls.Add(this.cmdunregister);
			base.Name = "Dialog2";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "解除注册";
			base.ResumeLayout(false);
		}
	}
}
