using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FtpTest.FtpServer.Authenticate;
using FtpTest.FtpServer.Connections;
using FtpTest.FtpServer.File;
using FtpTest.FtpServer.Trace;

namespace FtpTest.FtpServer
{
    /// <summary>
    /// A small FTP server (RFC 959, no TLS): each accepted control connection is served by its own
    /// FtpControlConnection until the client quits or the server is cancelled.
    /// </summary>
    public class FtpServer
    {
        private readonly IPEndPoint endPoint;
        private readonly IFileProviderFactory fileProviderFactory;
        private readonly IDataConnectionFactory dataConnectionFactory;
        private readonly IAuthenticator authenticator;

        public FtpServer(IPEndPoint endPoint, IFileProviderFactory fileProviderFactory,
            IDataConnectionFactory dataConnectionFactory, IAuthenticator authenticator)
        {
            this.endPoint = endPoint;
            this.fileProviderFactory = fileProviderFactory;
            this.dataConnectionFactory = dataConnectionFactory;
            this.authenticator = authenticator;
        }

        public FtpTracer Tracer { get; } = new FtpTracer();

        /// <summary>
        /// Listens at once (before the first await), then accepts control connections until the
        /// token is cancelled.
        /// </summary>
        public async Task RunAsync(CancellationToken cancellationToken)
        {
            var listener = new TcpListener(endPoint);
            listener.Start();
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync(cancellationToken);
                    var connection = new FtpControlConnection(client, fileProviderFactory, dataConnectionFactory,
                        authenticator, Tracer);
                    _ = connection.RunAsync(cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelled: stop accepting.
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
