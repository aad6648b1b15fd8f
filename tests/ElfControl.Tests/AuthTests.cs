using System.Linq;
using System.Threading.Tasks;
using Device;
using ElfControl.Servers;
using Xunit;

namespace ElfControl.Tests
{
    public class AuthTests
    {
        [Fact]
        public async Task DeniedDevicesAskForAuthorisationAndARefusalGivesNone()
        {
            using var server = new AuthServerStandIn(9012);

            Assert.Null(await ElfAuthServer.GetAuthAsync(" key ", new[] { "dev1" }));

            var request = server.Requests.Single();
            Assert.Equal("getAuth", (string)request["action"]);
            Assert.Equal("key", (string)request["apiKey"]);
            Assert.Equal("dev1", (string)request["devIds"][0]);
        }
    }
}
