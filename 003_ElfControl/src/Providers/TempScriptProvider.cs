using ElfControl.Entitys;
using GalvaTro.DbBase;
using LiteDB;

namespace ElfControl.Providers
{
    /// <summary>
    /// Saved script UI contents, looked up by name.
    /// </summary>
    public class TempScriptProvider : DbModelBase<TempScriptProvider, TempScript>
    {
        public override void SetEnsure(LiteCollection<TempScript> collection)
        {
            collection.EnsureIndex(x => x.Name);
        }
    }
}
