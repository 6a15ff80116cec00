/*
 * Tests the WebSocket server that the menu starts and the client link to a peer server.
 * StartServer takes a free port, stores it in GlobalStatic.socketPort, builds the menu and clicks
 * start. Dispose stops both managers so the next test begins with no server running. The tests
 * check three things: broadcast to every client, removal of closed clients, and that messages from
 * a peer become readings that are passed to local clients, with the link reopened after the peer
 * restarts.
 */
using System;
using WebSocketSharp.Server;
using Xunit;

namespace WeightScale.Tests
{
	public class WebSocketTests : IDisposable
	{
		public void Dispose()
		{
			GlobalStatic.clientwebSocketServerManager.Stop();
			GlobalStatic.webSocketServerManager.Stop();
		}

		private static int StartServer()
		{
			int port = Helpers.FreePort();
			GlobalStatic.socketPort = port.ToString();
			MyMenu.Set();
			MyMenu.socketStartMenuItem.PerformClick();
			Assert.True(GlobalStatic.webSocketServerManager.IsRunning);
			return port;
		}

		[Fact]
		public void ServerSendsToEveryClientUntilStopped()
		{
			int port = StartServer();
			using (var first = new TestClient(port))
			using (var second = new TestClient(port))
			{
				Assert.True(Helpers.WaitUntil(() => GlobalStatic.webSocketServerManager.clients.Count == 2));
				// Starting a running server leaves it and its clients as they are.
				GlobalStatic.webSocketServerManager.Start();
				GlobalStatic.webSocketServerManager.SendToAll("+04.00kg");
				Assert.Equal("+04.00kg", first.Next());
				Assert.Equal("+04.00kg", second.Next());

				MyMenu.socketStopMenuItem.PerformClick();
				Assert.False(GlobalStatic.webSocketServerManager.IsRunning);
				Assert.Empty(GlobalStatic.webSocketServerManager.clients);
				Assert.True(MyMenu.socketStartMenuItem.Enabled);
			}
			// Once stopped, nothing listens on the port, so connecting must throw.
			Assert.ThrowsAny<Exception>(() => new TestClient(port));
		}

		[Fact]
		public void ClosedClientIsDroppedFromTheServer()
		{
			int port = StartServer();
			var client = new TestClient(port);
			Assert.True(Helpers.WaitUntil(() => GlobalStatic.webSocketServerManager.clients.Count == 1));
			client.Dispose();
			Assert.True(Helpers.WaitUntil(() => GlobalStatic.webSocketServerManager.clients.Count == 0));
		}

		/// <summary>
		/// An empty behavior is enough for the peer to accept the client session and broadcast to
		/// it.
		/// </summary>
		public class Peer : WebSocketBehavior
		{
		}

		[Fact]
		public void ClientMessagesBecomeReadingsAndReachTheServersClients()
		{
			int port = StartServer();
			int peerPort = Helpers.FreePort();
			var peer = new WebSocketServer(peerPort);
			peer.AddWebSocketService<Peer>("/");
			peer.Start();
			try
			{
				// The port is set before the click, so the client connects to this peer.
				GlobalStatic.clientsocketPort = peerPort.ToString();
				MyMenu.clientsocketStartMenuItem.PerformClick();
				Assert.True(Helpers.WaitUntil(() => peer.WebSocketServices["/"].Sessions.Count == 1));
				// The reconnect thread does not keep the process alive after Exit.
				Assert.True(GlobalStatic.clientwebSocketServerManager.autoConnect.IsBackground);
				using (var client = new TestClient(port))
				{
					Assert.True(Helpers.WaitUntil(() => GlobalStatic.webSocketServerManager.clients.Count == 1));
					GlobalStatic.readserialdata = "before";
					// The blank message goes first; because the client's next message is the
					// weight, the blank one was not forwarded.
					peer.WebSocketServices["/"].Sessions.Broadcast("  ");
					peer.WebSocketServices["/"].Sessions.Broadcast("+05.00kg");
					Assert.Equal("+05.00kg", client.Next());
					Assert.Equal("+05.00kg", GlobalStatic.readserialdata);
				}

				// A dropped link is opened again by the reconnect thread.
				peer.Stop();
				// A new server on the same port gets a session only if the reconnect thread
				// connects again.
				peer = new WebSocketServer(peerPort);
				peer.AddWebSocketService<Peer>("/");
				peer.Start();
				Assert.True(Helpers.WaitUntil(() => peer.WebSocketServices["/"].Sessions.Count == 1));
			}
			finally
			{
				// Stops whichever peer instance is current, including the restarted one.
				peer.Stop();
			}
		}
	}
}
