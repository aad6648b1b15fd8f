using System.Threading.Tasks;

namespace ElfControl.Servers
{
    public static class IpServer
    {
        public static Task<string> GetServerIp()
        {
            string ip = "203.0.113.10";
            return Task.FromResult(ip);
        }
    }
}
