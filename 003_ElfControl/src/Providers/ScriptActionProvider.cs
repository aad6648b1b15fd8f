using ElfControl.Entitys;
using GalvaTro.DbBase;
using LiteDB;

namespace ElfControl.Providers
{
    /// <summary>
    /// Recorded action lists, looked up by name.
    /// </summary>
    public class ScriptActionProvider : DbModelBase<ScriptActionProvider, ScriptActions>
    {
        public override void SetEnsure(LiteCollection<ScriptActions> collection)
        {
            collection.EnsureIndex(x => x.Name);
        }
    }
}
