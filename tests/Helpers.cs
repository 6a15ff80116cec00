using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program's state is static and shared: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeightScale.Tests
{
	internal static class Helpers
	{
		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
		{
			for (int waited = 0; !condition(); waited += 50)
			{
				if (waited > milliseconds)
				{
					return false;
				}
				Thread.Sleep(50);
			}
			return true;
		}

		/// <summary>
		/// Where ReadParam and the menu look for a settings file: beside the running executable.
		/// </summary>
		public static string SettingFile(string name)
		{
			return Path.Combine(Application.StartupPath, name);
		}

		public static void DeleteSettingFiles(params string[] names)
		{
			foreach (string name in names)
			{
				File.Delete(SettingFile(name));
			}
		}
	}

	/// <summary>
	/// A WebSocket client that keeps every text message it receives.
	/// </summary>
	internal sealed class TestClient : IDisposable
	{
		public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

		private readonly WebSocket4Net.WebSocket socket;

		public TestClient(int port)
		{
			socket = new WebSocket4Net.WebSocket("ws://127.0.0.1:" + port + "/");
			socket.MessageReceived += (sender, e) => Messages.Add(e.Message);
			socket.Open();
			Helpers.WaitUntil(() => socket.State == WebSocket4Net.WebSocketState.Open || socket.State == WebSocket4Net.WebSocketState.Closed);
			Assert.Equal(WebSocket4Net.WebSocketState.Open, socket.State);
		}

		public string Next()
		{
			string message;
			Assert.True(Messages.TryTake(out message, 10000), "no message arrived");
			return message;
		}

		public void Dispose()
		{
			socket.Close();
		}
	}
}
