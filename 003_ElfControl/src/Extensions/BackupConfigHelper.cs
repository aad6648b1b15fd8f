using System.IO;
using System.IO.Compression;
using GalvaTro.DbBase;

namespace ElfControl.Extensions
{
    /// <summary>
    /// A backup (.data) is a zip of the database and the two settings files; Recover writes them back
    /// in place. The program is restarted after a recover.
    /// </summary>
    public static class BackupConfigHelper
    {
        public static void Backup(string file)
        {
            LiteDbConfig.Db?.Checkpoint();
            using var zip = ZipFile.Open(file, ZipArchiveMode.Create);
            foreach (var source in new[] { LiteDbConfig.DbFile, Extensions.UserConfigFile, Extensions.AppConfigFile })
            {
                if (!File.Exists(source)) continue;
                using var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var output = zip.CreateEntry(Path.GetFileName(source)).Open();
                input.CopyTo(output);
            }
        }

        public static void Recover(string file)
        {
            using var zip = ZipFile.OpenRead(file);
            LiteDbConfig.Db?.Dispose();
            LiteDbConfig.Db = null;
            foreach (var target in new[] { LiteDbConfig.DbFile, Extensions.UserConfigFile, Extensions.AppConfigFile })
            {
                var entry = zip.GetEntry(Path.GetFileName(target));
                if (entry == null) continue;
                var dir = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                entry.ExtractToFile(target, true);
            }
        }
    }
}
