using GalvaTro.Wpf.Util.Mvvm;
using System;

namespace ElfControl.Entitys
{
    /// <summary>
    /// Only Name raises change notifications. Views bound to the other properties won't update when
    /// those change.
    /// </summary>
    public class MenuInfo : BindableBase
    {
        public string Name
        {
            get
            {
                return GetProperty(() => Name);
            }
            set
            {
                SetProperty(() => Name, value);
            }
        }

        /// <summary>
        /// 分组名用于选中
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 如果是目录则代表子页面的类型完整名 类似**.ServerHost ,非则代表页面类型
        /// </summary>
        public Type ContentType { get; set; }

        /// <summary>
        /// 如果是目录则是否已经初始化子页面
        /// </summary>
        public bool IsInit { get; set; }

        /// <summary>
        /// 是否目录
        /// </summary>
        public bool IsDir { get; set; }

        /// <summary>
        /// 父目录路径 null代表根目录
        /// </summary>
        public string ParentPath { get; set; }

        public string Arg { get; set; }

        public string Language { get; set; }
    }
}
