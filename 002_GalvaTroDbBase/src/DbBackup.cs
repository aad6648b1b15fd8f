/*
 * Copies the database file into a fixed backup folder, creating the folder if needed, and prints
 * any failure instead of throwing it.
 */
using System;
using System.IO;

namespace GalvaTro.DbBase
{
    public class DbBackup
    {
        private const string DbName = "GalvaTro.db";
        private const string SaveDir = @"C:\DbBackup";

        public void Backup(string name)
        {
            try
            {
                if (!Directory.Exists(SaveDir))
                    Directory.CreateDirectory(SaveDir);

                Console.WriteLine("-->开始备份数据库");
                // The file name is month, day, hour and minute, then the given name. File.Copy
                // does not overwrite, so a second backup with the same name in the same minute
                // fails and is printed.
                File.Copy(DbName, Path.Combine(SaveDir, $"{DateTime.Now:MMddHHmm}-{name}.db"));
                Console.WriteLine("结束备份数据库<--");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
