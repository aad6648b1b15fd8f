/*
 * Describes a data channel opened actively to a remote address or passively by listening and then
 * accepting, which then copies data from or into a caller's Stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace FtpTest.FtpServer.Connections
{
    public interface IDataConnection
    {
        bool IsOpen { get; }

        // 存放数据连接协议，如果是active，存放两种ip类型;如果是passive，存放两种tcp类型
        IEnumerable<int> SupportedActiveProtocal { get; }

        IEnumerable<int> SupportedPassiveProtocal { get; }

        // 建立主动连接
        Task ConnectActiveAsync(IPAddress remoteIP, int remotePort, int protocal);

        // 建立被动连接
        IPEndPoint Listen();

        int ExtendedListen(int protocal);

        Task AcceptAsync();

        Task DisconnectAsync();

        Task SendAsync(Stream streamToRead);

        Task RecieveAsync(Stream streamToWrite);

        void Close();
    }
}
