using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalvaTro.Util
{
    public static class MD5Helper
    {
        /// <summary>
        /// The MD5 of a file's content as 32 lower-case hex digits. The file is opened for
        /// reading while others may still write it. Throws as File.Open does when it is missing.
        /// </summary>
        public static string GetMD5HashFromFile(this string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(stream));
            }
        }

        internal static string ToHex(byte[] hash)
        {
            var builder = new StringBuilder(hash.Length * 2);
            foreach (var b in hash) builder.Append(b.ToString("x2"));
            return builder.ToString();
        }
    }
}
