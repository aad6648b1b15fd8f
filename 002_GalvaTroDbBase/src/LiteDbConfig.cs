/*
 * Holds the shared database instance, its file name, and the lock used around opening and upserts.
 */
using LiteDB;

namespace GalvaTro.DbBase
{
    public static class LiteDbConfig
    {
        public static LiteDatabase Db;
        public static string DbFile = "GalvaTro.db";

        internal static readonly object Lock = new object();
    }
}
