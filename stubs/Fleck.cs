// Stand-in for Fleck, the WebSocket server library, which is not served here. Only the members
// that WebSocketServerManager calls; the work is handed on to websocket-sharp, whose server runs
// under Mono (Mono's own HttpListener cannot accept WebSockets).
using System;
using WebSocketSharp;

namespace Fleck
{
	public enum LogLevel
	{
		Info
	}

	public static class FleckLog
	{
		public static LogLevel Level;
	}

	public class WebSocketConnectionInfo
	{
		public Guid Id { get; } = Guid.NewGuid();
	}

	public interface IWebSocketConnection
	{
		Action OnOpen { get; set; }

		Action OnClose { get; set; }

		Action<string> OnMessage { get; set; }

		WebSocketConnectionInfo ConnectionInfo { get; }

		void Send(string message);

		void Close();
	}

	public class WebSocketServer : IDisposable
	{
		private readonly WebSocketSharp.Server.WebSocketServer server;

		/// <summary>
		/// The location is a ws:// URI; the server listens on its address and port. websocket-sharp
		/// listens on one address family, so supportDualStack changes nothing here.
		/// </summary>
		public WebSocketServer(string location, bool supportDualStack)
		{
			server = new WebSocketSharp.Server.WebSocketServer(location);
		}

		/// <summary>
		/// Each new connection is handed to config, then its OnOpen runs.
		/// </summary>
		public void Start(Action<IWebSocketConnection> config)
		{
			server.Log.Level = (WebSocketSharp.LogLevel)Enum.Parse(typeof(WebSocketSharp.LogLevel), FleckLog.Level.ToString());
			server.AddWebSocketService<Session>("/", session => session.Config = config);
			server.Start();
		}

		public void Dispose()
		{
			server.Stop();
		}

		private class Connection : IWebSocketConnection
		{
			internal WebSocket Socket;

			public Action OnOpen { get; set; }

			public Action OnClose { get; set; }

			public Action<string> OnMessage { get; set; }

			public WebSocketConnectionInfo ConnectionInfo { get; } = new WebSocketConnectionInfo();

			public void Send(string message)
			{
				Socket.Send(message);
			}

			public void Close()
			{
				Socket.Close();
			}
		}

		private class Session : WebSocketSharp.Server.WebSocketBehavior
		{
			internal Action<IWebSocketConnection> Config;

			private readonly Connection connection = new Connection();

			protected override void OnOpen()
			{
				connection.Socket = Context.WebSocket;
				Config(connection);
				connection.OnOpen?.Invoke();
			}

			protected override void OnMessage(MessageEventArgs e)
			{
				if (e.IsText)
				{
					connection.OnMessage?.Invoke(e.Data);
				}
			}

			protected override void OnClose(CloseEventArgs e)
			{
				connection.OnClose?.Invoke();
			}
		}
	}
}
