/*
 * Takes a key typed by the user and hands it, trimmed, to the licence control on
 * GlobalStatic.FirstDialog, then closes; an exception from that call is swallowed, so the form
 * closes either way.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WeightScale
{
	/// <summary>
	/// The register form that Dialog's register button opens. The key goes to the licence control
	/// of GlobalStatic.FirstDialog, whose Registration event Dialog handles.
	/// </summary>
	public class Dialog1 : Form
	{
		internal Label label1;

		internal TextBox textBox1;

		internal Button cmdregister;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Dialog1()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void cmdregister_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Trim drops spaces or line breaks pasted around the key before it is passed on.
				GlobalStatic.FirstDialog.AxActiveLock1.Register(textBox1.Text.Trim());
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
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.cmdregister = new System.Windows.Forms.Button();
			base.SuspendLayout();
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 20);
			this.label1.Text = "注册码：";
			this.textBox1.Location = new System.Drawing.Point(78, 12);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(220, 20);
			this.textBox1.TabIndex = 0;
			this.cmdregister.Location = new System.Drawing.Point(223, 44);
			this.cmdregister.Name = "cmdregister";
			this.cmdregister.Size = new System.Drawing.Size(75, 23);
			this.cmdregister.TabIndex = 1;
			this.cmdregister.Text = "注册";
			this.cmdregister.Click += new System.EventHandler(cmdregister_Click);
			base.ClientSize = new System.Drawing.Size(310, 79);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.textBox1);
			base.Controls.Add(this.cmdregister);
			base.Name = "Dialog1";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "注册";
			base.ResumeLayout(false);
		}
	}
}
