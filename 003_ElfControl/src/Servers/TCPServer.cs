using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElfControl.Data;
using GalvaTro.Models.Users;
using GalvaTro.Util.Extensions;
using GalvaTro.Wpf.Util.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElfControl.Servers
{
    /// <summary>
    /// 账号服务器客户端：每行一个 JSON 请求，服务器每行回一个 JSON 应答（Code、Msg、Data）
    /// </summary>
    public class TCPServer
    {
        public static TCPServer Instance { get; } = new TCPServer();

        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        /// <summary>
        /// 连接服务器（RuntimeData.Ip:RuntimeData.TcpPort）
        /// </summary>
        public static async Task<bool> Connect()
        {
            try
            {
                var client = new TcpClient();
                await client.ConnectAsync(RuntimeData.Ip, RuntimeData.TcpPort);
                var stream = client.GetStream();
                Instance._client?.Dispose();
                Instance._client = client;
                Instance._reader = new StreamReader(stream, Encoding.UTF8);
                Instance._writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 登录成功后初始化：向服务器取当前用户的会话（设备数量与到期、软件信息），发布会话，主界面据此载入基础数据
        /// </summary>
        public async Task Init()
        {
            var user = RuntimeData.CurrentUser;
            var res = await SendAsync<UserSession>(new { Cmd = "GetSession", Id = user.Id, Account = user.Account, Password = user.Password });
            if (res == null || res.Code != 0 || res.Data == null)
            {
                this.LogError("获取会话失败：" + res?.Msg);
                return;
            }

            RuntimeData.SoftInfo = res.Data.SoftInfo;
            user.DeviceNumberInfos = res.Data.DeviceNumberInfos;
            RuntimeData.CheckDeviceExpiration();
            this.GetEvent<GetSessionEvent>().Publish(res.Data);
        }

        public Task<TcpResponse<string>> LoginAsync(string account, string password, string uuid)
        {
            return SendAsync<string>(new { Cmd = "Login", Account = account, Password = password, Uuid = uuid });
        }

        public Task<TcpResponse<bool>> UnBinding(string account, string password)
        {
            return SendAsync<bool>(new { Cmd = "UnBinding", Account = account, Password = password });
        }

        public Task<TcpResponse<bool>> FeedbackIssue(string issue, string account)
        {
            return SendAsync<bool>(new { Cmd = "FeedbackIssue", Issue = issue, Account = account });
        }

        public Task<TcpResponse<bool>> RegisterAsync(string account, string password)
        {
            return SendAsync<bool>(new { Cmd = "Register", Account = account, Password = password });
        }

        public Task<TcpResponse<bool>> UpdatePasswordAsync(string account, string password, string newPassword)
        {
            return SendAsync<bool>(new { Cmd = "UpdatePassword", Account = account, Password = password, NewPassword = newPassword });
        }

        public Task<TcpResponse<bool>> RechargeAsync(string account, string card)
        {
            return SendAsync<bool>(new { Cmd = "Recharge", Account = account, Card = card });
        }

        /// <summary>
        /// 发送请求并等待应答；未连接或连接断开时返回 null
        /// </summary>
        private async Task<TcpResponse<T>> SendAsync<T>(object request)
        {
            await _lock.WaitAsync();
            try
            {
                if (_writer == null) return null;
                await _writer.WriteLineAsync(JsonConvert.SerializeObject(request));
                var line = await _reader.ReadLineAsync();
                return line == null ? null : JObject.Parse(line).ToObject<TcpResponse<T>>();
            }
            catch (IOException)
            {
                return null;
            }
            finally
            {
                _lock.Release();
            }
        }
    }

    public class TcpResponse<T>
    {
        public int Code { get; set; }

        public string Msg { get; set; }

        public T Data { get; set; }
    }
}
