/*
 * Produces the data connection to use for a given local IP address.
 */
using System.Net;

namespace FtpTest.FtpServer.Connections
{
    public interface IDataConnectionFactory
    {
        IDataConnection GetDataConnection(IPAddress localIP);
    }
}
