using System.IO;
using System.Text;

namespace ElfControl.Properties
{
    /// <summary>
    /// Files embedded from 003_ElfControl/Resources: zk_ts.lua, zk_te.lua and lua_ftp.lua.
    /// </summary>
    public static class Resources
    {
        public static byte[] zk_ts => Read("zk_ts.lua");

        public static byte[] zk_te => Read("zk_te.lua");

        public static string lua_ftp => Encoding.UTF8.GetString(Read("lua_ftp.lua"));

        private static byte[] Read(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("ElfControl.Resources." + name))
            {
                if (stream == null) throw new FileNotFoundException("Resource not in this build", name);
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
