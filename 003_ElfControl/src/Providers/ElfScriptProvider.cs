using ElfControl.Entitys;
using GalvaTro.DbBase;
using LiteDB;

namespace ElfControl.Providers
{
    /// <summary>
    /// Scripts; loaded per account at startup.
    /// </summary>
    public class ElfScriptProvider : DbModelBase<ElfScriptProvider, ElfScript>
    {
        public override void SetEnsure(LiteCollection<ElfScript> collection)
        {
            collection.EnsureIndex(x => x.Account);
        }
    }
}
