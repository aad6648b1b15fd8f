using System.Threading.Tasks;

namespace ElfControl.Servers
{
    public static class IpServer
    {
        public static Task<string> GetServerIp()
        {
            // ELF_SERVER_IP points the program at another server, e.g. 127.0.0.1 for a stand-in.
            string ip = System.Environment.GetEnvironmentVariable("ELF_SERVER_IP") ?? "203.0.113.10";
            return Task.FromResult(ip);
        }
    }
}
