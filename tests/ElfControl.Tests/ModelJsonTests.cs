using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GalvaTro.DbBase;
using GalvaTro.Models.ContractResolvers;
using GalvaTro.Models.Scripts;
using GalvaTro.Models.Users;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElfControl.Tests
{
    public class ModelJsonTests
    {
        [Fact]
        public void ScriptRoundTripsThroughItsConverters()
        {
            var script = new Script
            {
                Name = "tap",
                Pos = new Point(10, 20),
                ColorItems = new List<ColorItem> { new ColorItem { X = 1, Y = 2, Color = 0xff0000 } },
                MultiColor = new MultiColor { Color = 0x00ff00, Value = "v", Sim = 90, X1 = 0, Y1 = 0, X2 = 100, Y2 = 200 }
            };

            var json = JsonConvert.SerializeObject(script);
            Assert.Equal(new[] { 1, 2, 0xff0000 }, JObject.Parse(json)["color"][0].ToObject<int[]>());

            var back = JsonConvert.DeserializeObject<Script>(json);
            Assert.Equal(new Point(10, 20), back.Pos);
            Assert.Equal(0xff0000, back.ColorItems[0].Color);
            Assert.Equal(200, back.MultiColor.Y2);
            // A script saved with no multi-colour reads back without one.
            Assert.Null(JsonConvert.DeserializeObject<Script>(JsonConvert.SerializeObject(new Script { Name = "none" })).MultiColor);
        }

        [Fact]
        public void StringFormsAreParsedAsHex()
        {
            var back = JsonConvert.DeserializeObject<Script>(
                "{\"pos\":\"5,6\",\"color\":\"{10,20,ff0000},{30,40,00ff00}\",\"mcolor\":\"{ff8800,\\\"abc\\\",90,0,0,100,200}\"}");

            Assert.Equal(new Point(5, 6), back.Pos);
            Assert.Equal(2, back.ColorItems.Count);
            Assert.Equal(0x00ff00, back.ColorItems[1].Color);
            Assert.Equal(0xff8800, back.MultiColor.Color);
            Assert.Equal(90, back.MultiColor.Sim);
            // A quoted value that ends the list leaves seven fields, which gives no colour.
            Assert.Null(JsonConvert.DeserializeObject<Script>("{\"mcolor\":\"{ff8800,90,0,0,100,200,\\\"abc\\\"}\"}").MultiColor);
        }

        [Fact]
        public void ContractResolverKeepsOrDropsTheNamedProperties()
        {
            var user = new UserData { Account = "elf", Password = "secret" };

            var kept = JObject.Parse(JsonConvert.SerializeObject(user,
                new JsonSerializerSettings { ContractResolver = new LimitPropsContractResolver(new[] { "account" }) }));
            var dropped = JObject.Parse(JsonConvert.SerializeObject(user,
                new JsonSerializerSettings { ContractResolver = new LimitPropsContractResolver(new[] { "account" }, false) }));

            Assert.Equal(new[] { "account" }, new List<string>(((IDictionary<string, JToken>)kept).Keys));
            Assert.Null(dropped["account"]);
            Assert.Equal("secret", dropped["password"].ToString());
        }
    }

    [Collection("db")]
    public class DbBackupTests
    {
        [Fact]
        public void BackupCopiesTheDatabaseFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "elfbackup-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var old = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(dir);
                File.WriteAllText("GalvaTro.db", "data");

                new DbBackup().Backup("before");
                // A second backup in the same minute would overwrite it; it is refused and only printed.
                new DbBackup().Backup("before");

                var saved = Directory.GetFiles(Path.Combine(dir, @"C:\DbBackup"));
                Assert.Single(saved);
                Assert.EndsWith("-before.db", saved[0]);
                Assert.Equal("data", File.ReadAllText(saved[0]));
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
            }
        }
    }
}
