/*
 * UpgradeAsync wraps a plain-text stream and returns a new stream, which DisconnectAsync later
 * takes back to shut it down.
 */
using System.IO;
using System.Threading.Tasks;

namespace FtpTest.FtpServer.Connections
{
    public interface IControlConnectionSslFactory
    {
        Task<Stream> UpgradeAsync(Stream plainTextStream);

        Task DisconnectAsync(Stream sslStream);
    }
}
