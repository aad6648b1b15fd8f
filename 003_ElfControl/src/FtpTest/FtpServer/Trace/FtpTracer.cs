using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace FtpTest.FtpServer.Trace
{
    /// <summary>
    /// Follows the control connections of a server: who is connected now, and an event when a user
    /// connects.
    /// </summary>
    public class FtpTracer
    {
        private readonly List<IPEndPoint> connectedUsers = new List<IPEndPoint>();

        public FtpTracer()
        {
            ConnectedUsersView = new ReadOnlyCollection<IPEndPoint>(connectedUsers);
        }

        public event Action<IPEndPoint> UserConnected;

        // 当前连接的用户（控制连接的远端地址）
        public ReadOnlyCollection<IPEndPoint> ConnectedUsersView { get; }

        internal void TraceUserConnection(IPEndPoint remoteAddress)
        {
            lock (connectedUsers)
            {
                connectedUsers.Add(remoteAddress);
            }
            UserConnected?.Invoke(remoteAddress);
        }

        internal void TraceUserDisconnection(IPEndPoint remoteAddress)
        {
            lock (connectedUsers)
            {
                connectedUsers.Remove(remoteAddress);
            }
        }
    }
}
