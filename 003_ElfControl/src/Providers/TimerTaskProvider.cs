using ElfControl.Entitys;
using GalvaTro.DbBase;
using LiteDB;

namespace ElfControl.Providers
{
    /// <summary>
    /// Timed tasks, kept in memory: the timer server reads the open ones every second, and edits
    /// made in the task window reach it through the same instances.
    /// </summary>
    public class TimerTaskProvider : DbCacheModelBase<TimerTaskProvider, TimerTask>
    {
        public override void SetEnsure(LiteCollection<TimerTask> collection)
        {
            collection.EnsureIndex(x => x.IsOpen);
        }
    }
}
