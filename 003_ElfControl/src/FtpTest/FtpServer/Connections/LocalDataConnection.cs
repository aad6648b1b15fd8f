using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace FtpTest.FtpServer.Connections
{
    /// <summary>
    /// A plain TCP data connection: active (the server connects to the client) or passive (the server
    /// listens on a free port of the local address and the client connects).
    /// </summary>
    public class LocalDataConnection : IDataConnection
    {
        private readonly IPAddress localIP;
        private TcpListener listener;
        private TcpClient client;

        public LocalDataConnection(IPAddress localIP)
        {
            this.localIP = localIP;
        }

        public bool IsOpen => client != null && client.Connected;

        // RFC 2428: 1 = IPv4, 2 = IPv6
        public IEnumerable<int> SupportedActiveProtocal => new[] { 1, 2 };

        public IEnumerable<int> SupportedPassiveProtocal => new[] { 1, 2 };

        public async Task ConnectActiveAsync(IPAddress remoteIP, int remotePort, int protocal)
        {
            client = new TcpClient(remoteIP.AddressFamily);
            await client.ConnectAsync(remoteIP, remotePort);
        }

        public IPEndPoint Listen()
        {
            listener = new TcpListener(localIP, 0);
            listener.Start();
            return (IPEndPoint)listener.LocalEndpoint;
        }

        public int ExtendedListen(int protocal)
        {
            return Listen().Port;
        }

        public async Task AcceptAsync()
        {
            client = await listener.AcceptTcpClientAsync();
            listener.Stop();
            listener = null;
        }

        public Task DisconnectAsync()
        {
            Close();
            return Task.CompletedTask;
        }

        public Task SendAsync(Stream streamToRead)
        {
            return streamToRead.CopyToAsync(client.GetStream());
        }

        public Task RecieveAsync(Stream streamToWrite)
        {
            return client.GetStream().CopyToAsync(streamToWrite);
        }

        public void Close()
        {
            client?.Close();
            client = null;
            listener?.Stop();
            listener = null;
        }
    }
}
