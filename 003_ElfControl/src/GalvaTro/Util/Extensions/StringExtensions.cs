using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace GalvaTro.Util.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for a dotted IPv4 address of four parts, each 0-255 ("192.168.1.2").
        /// </summary>
        public static bool IsIP(this string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            var parts = text.Trim().Split('.');
            if (parts.Length != 4) return false;
            return IPAddress.TryParse(text.Trim(), out var ip) && ip.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// MD5 of the text's UTF-8 bytes as 32 lower-case hex digits.
        /// </summary>
        public static string Md5(this string text)
        {
            using (var md5 = MD5.Create())
            {
                return MD5Helper.ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }
    }
}
