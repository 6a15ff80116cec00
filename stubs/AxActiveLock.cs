// Stand-in for Axactivelock1884, the ActiveLock licence control: an ActiveX control, and there is
// no COM here. Only the members that the program calls. It keeps the trial in force: nothing is
// ever registered, and every registration is refused, as by a licence server that always refuses.
// The number of starts and the run dates are kept in one small file beside the executable.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Axactivelock1884
{
	public class __ActiveLock_RegistrationEvent : EventArgs
	{
		public bool wasSuccessful;

		public __ActiveLock_RegistrationEvent(bool wasSuccessful)
		{
			this.wasSuccessful = wasSuccessful;
		}
	}

	public class AxActiveLock : Control, ISupportInitialize
	{
		private static readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "activelock.dat");

		private static readonly int counter;

		private static readonly DateTime firstRunDate = DateTime.Now;

		private static readonly DateTime lastRunDate;

		/// <summary>
		/// Counts this start once per process, and stores its time for the next one.
		/// </summary>
		static AxActiveLock()
		{
			try
			{
				string[] lines = File.ReadAllLines(file);
				counter = int.Parse(lines[0]);
				firstRunDate = DateTime.Parse(lines[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				lastRunDate = DateTime.Parse(lines[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			catch
			{
				// no file yet: this is the first start
			}
			counter++;
			try
			{
				File.WriteAllLines(file, new[] { counter.ToString(), firstRunDate.ToString("o"), DateTime.Now.ToString("o") });
			}
			catch
			{
			}
		}

		public event EventHandler<__ActiveLock_RegistrationEvent> Registration;

		public AxHost.State OcxState { get; set; }

		public bool RegisteredUser
		{
			get { return false; }
		}

		/// <summary>
		/// The number of starts of the program so far, this one included.
		/// </summary>
		public int Counter
		{
			get { return counter; }
		}

		/// <summary>
		/// Whole days since the first start.
		/// </summary>
		public int UsedDays
		{
			get { return (int)(DateTime.Now - firstRunDate).TotalDays; }
		}

		/// <summary>
		/// The time stored by the start before this one.
		/// </summary>
		public DateTime LastRunDate
		{
			get { return lastRunDate; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>
		/// No key is accepted: Registration is raised with wasSuccessful false.
		/// </summary>
		public void Register(string key)
		{
			Registration?.Invoke(this, new __ActiveLock_RegistrationEvent(false));
		}

		/// <summary>
		/// Nothing is ever registered, so there is nothing to undo.
		/// </summary>
		public void Unregister()
		{
		}
	}
}
