using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AccountServer;
using ElfControl.Servers;
using GalvaTro.Models.Users;
using Newtonsoft.Json;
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

        [Fact]
        public async Task TheSessionFromTheServerGivesSoftInfoAndDeviceNumbers()
        {
            RuntimeData.CurrentUser = new UserData { Id = "1", Account = "elf", Password = "123456" };
            using (new AccountServerStandIn(RuntimeData.TcpPort))
            {
                Assert.True(await TCPServer.Connect());
                await TCPServer.Instance.Init();
            }
            Assert.Null(RuntimeData.SoftInfo);
            Assert.Equal(0, RuntimeData.CurrentUser.AllowCount);

            using (var listener = new TcpListener(IPAddress.Loopback, RuntimeData.TcpPort))
            {
                listener.Start();
                Assert.True(await TCPServer.Connect());
                using var client = await listener.AcceptTcpClientAsync();
                var init = TCPServer.Instance.Init();
                Assert.Contains("\"GetSession\"", await new StreamReader(client.GetStream()).ReadLineAsync());
                var session = new UserSession { SoftInfo = { Contact = "qq 10000" } };
                session.DeviceNumberInfos.Add(new DeviceNumberInfo { Number = 5, ExpirationTime = DateTime.Now.AddDays(30) });
                session.DeviceNumberInfos.Add(new DeviceNumberInfo { Number = 3, ExpirationTime = DateTime.Now.AddDays(60) });
                await new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLineAsync(JsonConvert.SerializeObject(new { Code = 0, Msg = "", Data = session }));
                await init;
            }

            Assert.Equal("qq 10000", RuntimeData.SoftInfo.Contact);
            Assert.Equal(2, RuntimeData.CurrentUser.DeviceNumberInfos.Count);
            Assert.Equal(8, RuntimeData.CurrentUser.AllowCount);
        }
    }
}
