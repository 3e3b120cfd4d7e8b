// Stand-in for SuperWebSocket and SuperSocket.SocketBase (not served by the registry): only the
// members AlnoDor calls, handing on to WebSocketSharp-netstandard's server.
using System;
using SuperSocket.SocketBase;
using SuperWebSocket.Command;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SuperSocket.SocketBase
{
    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);
}

namespace SuperWebSocket
{
    public class WebSocketSession
    {
        private readonly WebSocketSessionManager sessions;
        private readonly string id;

        internal WebSocketSession(WebSocketSessionManager sessions, string id)
        {
            this.sessions = sessions;
            this.id = id;
        }

        public void Send(string message)
        {
            sessions.SendTo(message, id);
        }
    }

    public class WebSocketServer
    {
        private WebSocketSharp.Server.WebSocketServer server;

        public event SessionHandler<WebSocketSession, string> NewMessageReceived;

        /// <summary>
        /// This stub's Setup always returns true and only creates the WebSocketSharp server,
        /// whereas SuperSocket's Setup can return false when its setup fails.
        /// </summary>
        public bool Setup(int port)
        {
            server = new WebSocketSharp.Server.WebSocketServer(port);
            server.AddWebSocketService<MessageBehavior>("/", behavior => behavior.Server = this);
            return true;
        }

        public bool Start()
        {
            if (server == null)
                return false;
            server.Start();
            return server.IsListening;
        }

        public void Stop()
        {
            if (server != null && server.IsListening)
                server.Stop();
        }

        internal void OnMessage(WebSocketSession session, string message)
        {
            NewMessageReceived?.Invoke(session, message);
        }
    }
}

namespace SuperWebSocket.Command
{
    public class MessageBehavior : WebSocketBehavior
    {
        internal SuperWebSocket.WebSocketServer Server;

        protected override void OnMessage(MessageEventArgs e)
        {
            Server.OnMessage(new SuperWebSocket.WebSocketSession(Sessions, ID), e.Data);
        }
    }
}
