using System;
using System.IO;
using System.Linq;
using GalvaTro.DbBase;
using GalvaTro.Models.Datas;
using GalvaTro.Models.Eifs;
using GalvaTro.Models.Users;
using LiteDB;
using Xunit;

namespace ElfControl.Tests
{
    /// <summary>
    /// One LiteDB file in a temp folder for the whole test run; set before any repository opens it.
    /// </summary>
    public static class TestDb
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "elftests-" + Guid.NewGuid().ToString("N"));

        public static void Init()
        {
            if (LiteDbConfig.Db != null) return;
            Directory.CreateDirectory(Folder);
            LiteDbConfig.DbFile = Path.Combine(Folder, "elf.db");
        }
    }

    [CollectionDefinition("db", DisableParallelization = true)]
    public class DbCollection
    {
    }

    public class SimulatorRepo : DbModelBase<SimulatorRepo, Simulator>
    {
        public override void SetEnsure(LiteCollection<Simulator> collection) => collection.EnsureIndex(x => x.Name);
    }

    public class UserCache : DbCacheModelBase<UserCache, UserData>
    {
        public override void SetEnsure(LiteCollection<UserData> collection) => collection.EnsureIndex(x => x.Account);
    }

    [Collection("db")]
    public class DbBaseTests
    {
        public DbBaseTests() => TestDb.Init();

        [Fact]
        public void ModelIsSavedFoundUpdatedAndDeleted()
        {
            var repo = SingleInstance<SimulatorRepo>.Instance;
            var sim = new Simulator { Name = "sim-a", Ip = "127.0.0.1", Version = "1.2" };

            Assert.True(repo.Add(sim));
            var found = repo.FindOne(sim.Id);
            Assert.Equal("sim-a", found.Name);
            Assert.Equal("1.2", found.Version);

            found.Ip = "127.0.0.2";
            Assert.True(repo.Update(found));
            Assert.Equal("127.0.0.2", repo.FindOne(x => x.Name == "sim-a").Ip);
            Assert.True(repo.Exists(x => x.Name == "sim-a"));

            Assert.True(repo.Del(sim.Id));
            Assert.Null(repo.FindOne(sim.Id));
        }

        [Fact]
        public void PagesAreOrderedAndCounted()
        {
            var repo = SingleInstance<SimulatorRepo>.Instance;
            repo.DelAll();
            repo.Adds(Enumerable.Range(1, 5).Select(i => new Simulator { Name = "p" + i, ShoutCount = i }).ToList());

            var (count, list) = repo.FindAllByPage(x => x.Name.StartsWith("p"), x => x.ShoutCount, true, 2, 2);

            Assert.Equal(5, count);
            Assert.Equal(new[] { 3, 2 }, list.Select(x => x.ShoutCount));
            // Emptying the collection keeps the indexes its repository ensures.
            Assert.Contains(LiteDbConfig.Db.GetCollection("$indexes").FindAll(),
                x => x["collection"] == nameof(SimulatorRepo) && x["name"] == "Name");
        }

        [Fact]
        public void CacheAnswersFromMemoryAndDatabase()
        {
            var cache = SingleInstance<UserCache>.Instance;
            var user = new UserData { Account = "elf", Password = "pw" };
            cache.Add(user);

            // The cache hands back the very object stored; the database holds an equal copy.
            Assert.Same(user, cache.FindOne(user.Id));
            var fromDb = LiteDbConfig.Db.GetCollection<UserData>(nameof(UserCache)).FindById(user.Id);
            Assert.Equal("elf", fromDb.Account);

            // A write the database refuses leaves the cache as the database has it.
            Assert.ThrowsAny<LiteException>(() => cache.Add(new UserData { Id = user.Id, Account = "other" }));
            Assert.Equal("elf", cache.FindOne(user.Id).Account);
            var unsaved = new UserData { Account = "ghost" };
            Assert.False(cache.Update(unsaved));
            Assert.Null(cache.FindOne(unsaved.Id));

            cache.Del(user.Id);
            Assert.False(cache.Exists(x => x.Account == "elf"));
            Assert.Null(LiteDbConfig.Db.GetCollection<UserData>(nameof(UserCache)).FindById(user.Id));
        }
    }
}
