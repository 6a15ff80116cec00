// Stand-in for RJCP.IO.Ports (SerialPortStream), which is not served here. Only the members that
// MySerialCore and GlobalStatic call. Mono's System.IO.Ports cannot open a pseudo-terminal, so Open
// opens the port's device path as a stream, and a background reader raises DataReceived as bytes
// arrive. A pty has no line settings, so the baud rate, data bits, parity and stop bits are not set.
// The scale itself is a device: a socat pty pair stands in for it (README).
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace RJCP.IO.Ports
{
	public enum Parity
	{
		None,
		Odd,
		Even,
		Mark,
		Space
	}

	public enum StopBits
	{
		One,
		OnePointFive,
		Two
	}

	public class SerialDataReceivedEventArgs : EventArgs
	{
	}

	public class SerialPortStream : IDisposable
	{
		private readonly string port;

		private readonly StringBuilder received = new StringBuilder();

		private readonly Decoder decoder = Encoding.UTF8.GetDecoder();

		private FileStream stream;

		public SerialPortStream(string port, int baud, int data, Parity parity, StopBits stopbits)
		{
			this.port = port;
		}

		public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

		public bool IsOpen
		{
			get { return stream != null; }
		}

		/// <summary>
		/// Throws, as a serial library does, when the port doesn't exist.
		/// </summary>
		public void Open()
		{
			FileStream opened = new FileStream(port, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			stream = opened;
			new Thread(() => Read(opened)) { IsBackground = true }.Start();
		}

		private void Read(FileStream opened)
		{
			byte[] bytes = new byte[256];
			char[] chars = new char[256];
			try
			{
				int count;
				while ((count = opened.Read(bytes, 0, bytes.Length)) > 0 && opened == stream)
				{
					lock (received)
					{
						received.Append(chars, 0, decoder.GetChars(bytes, 0, count, chars, 0));
					}
					DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
				}
			}
			catch
			{
				// the port was closed or went away: reading ends
			}
		}

		/// <summary>
		/// The text received since the last call.
		/// </summary>
		public string ReadExisting()
		{
			lock (received)
			{
				string text = received.ToString();
				received.Clear();
				return text;
			}
		}

		public void DiscardInBuffer()
		{
			lock (received)
			{
				received.Clear();
			}
		}

		/// <summary>
		/// Nothing is held back on the way out, so there is nothing to discard.
		/// </summary>
		public void DiscardOutBuffer()
		{
		}

		public void Close()
		{
			if (stream != null)
			{
				stream.Dispose();
				stream = null;
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}
