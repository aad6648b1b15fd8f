using System;
using GalvaTro.Wpf.Util.Mvvm;

namespace ElfControl.Entitys
{
    /// <summary>
    /// Menu entry bound to the view. Only Name raises change notification, so changing GroupName,
    /// IsDir, Arg or the other plain properties after binding does not refresh what is shown.
    /// </summary>
    public class MenuInfo : BindableBase
    {
        /// <summary>
        /// 菜单类
        /// </summary>
        public string Name
        {
            get => GetProperty(() => Name);
            set => SetProperty(() => Name, value);
        }

        /// <summary>
        /// 菜单分组名
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 菜单面板类型
        /// </summary>
        public Type ContentType { get; set; }

        /// <summary>
        /// 菜单点击一次后判断是否已初始化
        /// </summary>
        public bool IsInit { get; set; } = false;

        /// <summary>
        /// 是否是目录 如果是目录固定显示备注；如果不是目录显示文件名
        /// </summary>
        public bool IsDir { get; set; } = false;

        /// <summary>
        /// 父目录文件夹路径
        /// </summary>
        public string ParentPath { get; set; }
        /// <summary>
        /// 附带参数(场控脚本：模块化ID)
        /// </summary>
        public string Arg { get; set; }
        /// <summary>
        /// 菜单设置语言
        /// </summary>
        public string Language { get; set; }
    }
}
