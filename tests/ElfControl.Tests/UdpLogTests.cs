using System.Linq;
using ElfControl.Entitys;
using ElfControl.Servers;
using Xunit;

namespace ElfControl.Tests
{
    public class UdpLogTests
    {
        [Fact]
        public void DeviceLogLinesInBothMessageFormsReachTheLogServer()
        {
            var info = new ElfInfo { SoftType = SoftType.TouchSprite, DevName = "iPhone", DevAlias = "udp-log" };

            ElfUdpServer.Handle(info, "[[\"log\",\"first\"]]");
            ElfUdpServer.Handle(info, "{\"id\":\"log\",\"data\":\"second\"}");
            ElfUdpServer.Handle(info, "not json");

            var lines = ElfLogServer.QueryAll(x => x.Alias == "udp-log").Select(x => x.Content);
            Assert.Equal(new[] { "first", "second" }, lines);
        }
    }
}
