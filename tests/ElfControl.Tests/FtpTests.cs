using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FtpTest.FtpServer;
using FtpTest.FtpServer.Authenticate;
using FtpTest.FtpServer.Connections;
using FtpTest.FtpServer.File;
using Xunit;

namespace ElfControl.Tests
{
    public class FtpTests
    {
        [Fact]
        public async Task DeviceFetchesTheUploadedFileOverPassiveFtp()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(root, "big.bin"), "payload");
            var port = DeviceTests.FreePort();
            var server = new FtpServer(new IPEndPoint(IPAddress.Loopback, port), new SimpleFileProviderFactory(root),
                new LocalDataConnectionFactory(), new SimpleAuthenticator("a", "a"));
            using var cancel = new CancellationTokenSource();
            _ = server.RunAsync(cancel.Token);

            using var client = new TcpClient();
            await client.ConnectAsync(IPAddress.Loopback, port);
            var reader = new StreamReader(client.GetStream());
            var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            async Task<string> Send(string line)
            {
                await writer.WriteLineAsync(line);
                return await reader.ReadLineAsync();
            }

            Assert.StartsWith("220", await reader.ReadLineAsync());
            Assert.Single(server.Tracer.ConnectedUsersView);
            await Send("USER a");
            Assert.StartsWith("530", await Send("PASS b"));
            Assert.StartsWith("530", await Send("PWD"));
            await Send("USER a");
            Assert.StartsWith("230", await Send("PASS a"));
            Assert.StartsWith("550", await Send("CWD missing"));
            await Send("CWD ../..");
            Assert.Equal("257 \"/\"", await Send("PWD"));
            var pasv = await Send("PASV");
            var numbers = pasv.Substring(pasv.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(int.Parse).ToArray();
            using var data = new TcpClient();
            await data.ConnectAsync(IPAddress.Loopback, numbers[4] * 256 + numbers[5]);
            Assert.StartsWith("150", await Send("RETR /sub/../big.bin"));
            Assert.Equal("payload", await new StreamReader(data.GetStream()).ReadToEndAsync());
            Assert.StartsWith("226", await reader.ReadLineAsync());
            Assert.StartsWith("221", await Send("QUIT"));

            for (var i = 0; i < 50 && server.Tracer.ConnectedUsersView.Count > 0; i++) await Task.Delay(20);
            Assert.Empty(server.Tracer.ConnectedUsersView);
            cancel.Cancel();
        }
    }
}
