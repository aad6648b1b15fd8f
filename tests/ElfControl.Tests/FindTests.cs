using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ElfControl.Entitys;
using ElfControl.Servers;
using Xunit;

namespace ElfControl.Tests
{
    [Collection("db")]
    public class FindTests
    {
        public FindTests() => TestDb.Init();

        [Fact]
        public async Task ListeningWhileTheFindPortIsTakenLeavesTheProgramRunning()
        {
            using var taken = new UdpClient(new IPEndPoint(IPAddress.Any, 9978));
            RuntimeData.SoftType = SoftType.TouchElf;

            await ElfFindServer.ListenerEifAsync();
            await Task.Delay(500);
        }
    }
}
