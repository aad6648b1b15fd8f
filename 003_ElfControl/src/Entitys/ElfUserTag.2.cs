using GalvaTro.Models.Base;

namespace ElfControl.Entitys
{
    /// <summary>
    /// 账户标签
    /// </summary>
    public partial class ElfUserTag : BaseDb
    {
    }
}
