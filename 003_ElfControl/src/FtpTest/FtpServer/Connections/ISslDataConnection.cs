/*
 * Adds one awaitable step that upgrades the data connection to SSL.
 */
using System.Threading.Tasks;

namespace FtpTest.FtpServer.Connections
{
    public interface ISslDataConnection
    {
        Task UpgradeToSslAsync();
    }
}
