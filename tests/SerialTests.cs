/*
 * Tests the serial reading path from end to end. A socat process links two raw pseudo-terminals
 * under a fresh temporary directory: the test writes a reading into the "scale" end, and the
 * program opens the "port" end. Each test points GlobalStatic.comPort at a link before opening.
 * Dispose closes the serial core, stops the WebSocket server, kills socat and deletes the
 * directory, so shared static state does not carry into the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace WeightScale.Tests
{
	/// <summary>
	/// A socat pty pair stands in for the scale: what is written to one end arrives on the port.
	/// </summary>
	public class SerialTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own directory, so the link names never clash between runs.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		private readonly Process socat;

		public SerialTests()
		{
			Directory.CreateDirectory(dir);
			// raw and echo=0 pass bytes through unchanged and keep them from being echoed back to
			// the writer.
			socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + dir + "/scale pty,raw,echo=0,link=" + dir + "/port") { UseShellExecute = false });
			// socat creates the links after it starts, so the test waits for both to exist before
			// any test opens them.
			Assert.True(Helpers.WaitUntil(() => File.Exists(dir + "/scale") && File.Exists(dir + "/port")));
		}

		public void Dispose()
		{
			MySerialCore.Close();
			GlobalStatic.webSocketServerManager.Stop();
			socat.Kill();
			Directory.Delete(dir, true);
		}

		private void Weigh(string reading)
		{
			// Opening and disposing the stream for each reading pushes its bytes into the pty
			// right away.
			using (var scale = new FileStream(dir + "/scale", FileMode.Open, FileAccess.Write))
			{
				byte[] bytes = Encoding.ASCII.GetBytes(reading);
				scale.Write(bytes, 0, bytes.Length);
			}
		}

		[Fact]
		public void ReadingReachesReadserialdataAndTheWebSocketClients()
		{
			GlobalStatic.socketPort = Helpers.FreePort().ToString();
			GlobalStatic.webSocketServerManager.Start();
			GlobalStatic.comPort = dir + "/port";
			MyMenu.Set();
			MyMenu.serialStartMenuItem.PerformClick();
			Assert.True(MySerialCore.comSerial.IsOpen);
			Assert.False(MyMenu.serialStartMenuItem.Enabled);

			using (var client = new TestClient(int.Parse(GlobalStatic.socketPort)))
			{
				// Waiting until the server has registered the client ensures the reading is not
				// broadcast before the client is known.
				Assert.True(Helpers.WaitUntil(() => GlobalStatic.webSocketServerManager.clients.Count == 1));
				Weigh("ST,GS,+01.50kg\r\n");
				Assert.Equal("ST,GS,+01.50kg\r\n", client.Next());
				Assert.Equal("ST,GS,+01.50kg\r\n", GlobalStatic.readserialdata);

				MyMenu.serialStopMenuItem.PerformClick();
				Assert.Null(MySerialCore.comSerial);
				Weigh("ST,GS,+02.50kg\r\n");
				// After stopping, a second reading must not reach the client within one second.
				Assert.False(client.Messages.TryTake(out _, 1000));
			}
		}

		[Fact]
		public void BlankChunksAreNotReadings()
		{
			GlobalStatic.readserialdata = "before";
			GlobalStatic.comPort = dir + "/port";
			Assert.Equal(GlobalStatic.Localization["SERIALPORTOPENED"], MySerialCore.Open(false));
			Weigh(" \r\n");
			// A blank chunk leaves nothing to poll for, so a fixed pause gives the reader time to
			// have seen it.
			Thread.Sleep(1000);
			Assert.Equal("before", GlobalStatic.readserialdata);
			Weigh("+03.00kg");
			Assert.True(Helpers.WaitUntil(() => GlobalStatic.readserialdata == "+03.00kg"));
		}

		[Fact]
		public void OpenOnAMissingPortSaysItCannotBeOpened()
		{
			GlobalStatic.comPort = dir + "/missing";
			Assert.Equal(GlobalStatic.Localization["SERIALPORTCANNOTBEOPENED"], MySerialCore.Open(false));
			// A failed open still leaves comSerial set, but closed.
			Assert.False(MySerialCore.comSerial.IsOpen);
		}
	}
}
