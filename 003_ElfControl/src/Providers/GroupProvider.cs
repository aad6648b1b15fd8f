using ElfControl.Entitys;
using GalvaTro.DbBase;
using LiteDB;

namespace ElfControl.Providers
{
    /// <summary>
    /// Device groups; loaded per account at startup.
    /// </summary>
    public class GroupProvider : DbModelBase<GroupProvider, GroupInfo>
    {
        public override void SetEnsure(LiteCollection<GroupInfo> collection)
        {
            collection.EnsureIndex(x => x.Account);
        }
    }
}
