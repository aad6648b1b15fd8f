using ElfControl.Entitys;
using GalvaTro.DbBase;
using LiteDB;

namespace ElfControl.Providers
{
    /// <summary>
    /// Devices; loaded per account at startup.
    /// </summary>
    public class ElfInfoProvider : DbModelBase<ElfInfoProvider, ElfInfo>
    {
        public override void SetEnsure(LiteCollection<ElfInfo> collection)
        {
            collection.EnsureIndex(x => x.Account);
        }
    }
}
