/*
 * A window with no control box, kept on top, that shows a centred wait message. The parent
 * constructor centres it over a Form1 instead of the screen, and CloseWaitForm closes it.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WeightScale
{
	/// <summary>
	/// The small "please wait" window that WaitFormFunc shows on its own thread.
	/// </summary>
	public class WaitForm : Form
	{
		internal Label label1;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public WaitForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Placed over the parent when there is one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public WaitForm(Form1 parent)
		{
			InitializeComponent();
			if (parent != null)
			{
				base.StartPosition = FormStartPosition.Manual;
				// Centring: with a parent at Left 100 and Width 362 and a form 200 wide, x is 100
				// + (362 - 200) / 2 = 181; integer division drops any half pixel.
				base.Location = new System.Drawing.Point(parent.Left + (parent.Width - base.Width) / 2, parent.Top + (parent.Height - base.Height) / 2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseWaitForm()
		{
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			base.SuspendLayout();
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Name = "label1";
			this.label1.Text = "请稍候……";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			base.ClientSize = new System.Drawing.Size(200, 60);
			base.Controls.Add(this.label1);
			base.ControlBox = false;
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.Name = "WaitForm";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			base.TopMost = true;
			base.ResumeLayout(false);
		}
	}
}
