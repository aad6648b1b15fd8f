using System.Linq;
using System.Threading.Tasks;
using AccountServer;
using ElfControl.Servers;
using Xunit;

namespace ElfControl.Tests
{
    public class LoginTests
    {
        [Fact]
        public async Task LoginReachesTheAccountServerAndIsRefused()
        {
            using var server = new AccountServerStandIn(RuntimeData.TcpPort);

            Assert.True(await TCPServer.Connect());
            var res = await TCPServer.Instance.LoginAsync("elf", "123456", Computer.GetUUID());

            Assert.NotEqual(0, res.Code);
            Assert.Contains("elf", res.Msg);
            Assert.Null(res.Data);

            var feedback = await TCPServer.Instance.FeedbackIssue("crash on start", "qq[elf]");
            Assert.True(feedback.Data);
            Assert.Equal("qq[elf]: crash on start", server.Feedback.Single());
        }
    }
}
