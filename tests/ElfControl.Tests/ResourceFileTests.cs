using System.Collections;
using System.Linq;
using System.Resources;
using ElfControl.Properties;
using Xunit;

namespace ElfControl.Tests
{
    public class ResourceFileTests
    {
        [Fact]
        public void TheSamplesHelpersAndFtpScriptShipWithTheProgram()
        {
            // A pack URI "/Resources/<name>" is looked up as "resources/<name>" in lower case.
            using var reader = new ResourceReader(typeof(Resources).Assembly.GetManifestResourceStream("ElfControl.g.resources"));
            var keys = reader.Cast<DictionaryEntry>().Select(x => (string)x.Key).ToList();
            foreach (var name in new[] { "ts_code.lua", "enterprise.lua", "profession.lua", "zk_ts.lua", "te_code.lua", "zk_te.lua", "easyclick.js", "zkHelper.js", "luacode.txt" })
                Assert.Contains("resources/" + name.ToLowerInvariant(), keys);

            Assert.NotEmpty(Resources.zk_ts);
            Assert.NotEmpty(Resources.zk_te);
            foreach (var placeholder in new[] { "_SERVERIP_", "_SERVERPORT_", "_ROOT_", "_FILENAME_", "_CODE_" })
                Assert.Contains(placeholder, Resources.lua_ftp);
        }
    }
}
