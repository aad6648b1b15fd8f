using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Device;
using ElfControl.Entitys;
using ElfControl.Servers;
using GalvaTro.Models.Users;
using Xunit;

namespace ElfControl.Tests
{
    [Collection("db")]
    public class FindTests
    {
        public FindTests() => TestDb.Init();

        [Fact]
        public async Task AnIpScanEndsOnlyAfterTheFoundDeviceWasAskedItsName()
        {
            using var device = new TouchSpriteDeviceStandIn(50005, "dev-scan");
            RuntimeData.SoftType = SoftType.TouchSprite;
            RuntimeData.ElfInfos = new ObservableCollection<ElfInfo>();
            RuntimeData.CurrentUser = new UserData { Account = "scan" };
            RuntimeData.CurrentUser.DeviceNumberInfos.Add(new DeviceNumberInfo { Number = 5, ExpirationTime = DateTime.Now.AddDays(1) });

            Assert.True(await ElfFindServer.ScanIp(new[] { "127.0.0.1" }, _ => { }, CancellationToken.None));

            Assert.Contains("GET /devicename", device.Asked);
        }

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
