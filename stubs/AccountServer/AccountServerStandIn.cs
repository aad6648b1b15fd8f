// Stand-in for the account (login/licence) server that ElfControl's TCPServer talks to; the real one
// cannot be had. It speaks the same line-per-JSON protocol on 127.0.0.1, never grants a login, session,
// licence, account or recharge, and records the feedback it is sent.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AccountServer
{
    public class AccountServerStandIn : IDisposable
    {
        private readonly TcpListener _listener;

        public ConcurrentQueue<string> Feedback { get; } = new ConcurrentQueue<string>();

        public AccountServerStandIn(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _ = AcceptLoop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Serve(client);
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    var request = JObject.Parse(line);
                    await writer.WriteLineAsync(JsonConvert.SerializeObject(Answer(request)));
                }
            }
        }

        private object Answer(JObject request)
        {
            switch ((string)request["Cmd"])
            {
                case "Login":
                    return new { Code = 1, Msg = "账号 " + request["Account"] + " 未授权", Data = (string)null };
                case "UnBinding":
                case "Register":
                case "UpdatePassword":
                case "Recharge":
                    return new { Code = 1, Msg = "未授权", Data = false };
                case "GetSession":
                    return new { Code = 1, Msg = "未授权", Data = (object)null };
                case "FeedbackIssue":
                    Feedback.Enqueue(request["Account"] + ": " + request["Issue"]);
                    return new { Code = 0, Msg = "", Data = true };
                default:
                    return new { Code = 404, Msg = "未知命令", Data = (object)null };
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 9006;
            using (new AccountServerStandIn(port))
            using (new WebServerStandIn())
            using (new Device.AuthServerStandIn(9012))
            {
                Console.WriteLine("Account server stand-in on 127.0.0.1:" + port + ", update and API stand-in on 9005 and 6868, tutorial page on 8888, device authorisation on 9012, Enter to stop");
                Console.ReadLine();
            }
        }
    }
}
