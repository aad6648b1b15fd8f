using GalvaTro.Models.Base;

namespace ElfControl.Entitys
{
    /// <summary>
    /// Adds an Account field to every stored entity.
    /// </summary>
    public class DtoDomain : BaseDb
    {
        public string Account { get; set; }
    }
}
