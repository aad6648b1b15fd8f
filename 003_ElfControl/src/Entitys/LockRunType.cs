/*
 * Three lock modes, None, LockOnce and LockKeep, numbered 0 to 2.
 */
namespace ElfControl.Entitys
{
    public enum LockRunType
    {
        None,
        LockOnce,
        LockKeep
    }
}
