using ElfControl.Entitys;
using GalvaTro.DbBase;
using LiteDB;

namespace ElfControl.Providers
{
    /// <summary>
    /// YOLO models; loaded per account at startup.
    /// </summary>
    public class AIYOLOProvider : DbModelBase<AIYOLOProvider, AIYOLO>
    {
        public override void SetEnsure(LiteCollection<AIYOLO> collection)
        {
            collection.EnsureIndex(x => x.Account);
        }
    }
}
