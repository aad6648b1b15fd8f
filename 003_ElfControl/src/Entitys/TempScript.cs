using System;
using GalvaTro.Models.Base;

namespace ElfControl.Entitys
{
    public class TempScript : BaseDb
    {
        /// <summary>
        /// 名称(备注)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 对应UI
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// Same fields as TempScript but without the BaseDb base, for passing name and UI content
    /// outside storage.
    /// </summary>
    public class TempScriptDto
    {
        /// <summary>
        /// 名称(备注)
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// 对应UI
        /// </summary>
        public String Content { get; set; }
    }
}
