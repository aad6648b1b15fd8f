using System.IO;
using GalvaTro.Util;

namespace ElfControl.Entitys
{
    /// <summary>
    /// Lua文件
    /// </summary>
    public class LuaFile
    {
        /// <summary>
        /// Hashes the whole file on construction, so the path must exist and the cost grows with
        /// file size.
        /// </summary>
        public LuaFile(string fullName)
        {
            FullName = fullName;
            Name = Path.GetFileName(fullName);
            Extension = Path.GetExtension(fullName);
            MD5 = MD5Helper.GetMD5HashFromFile(fullName);
        }

        /// <summary>
        /// 完整路径
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// 文件名字
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 文件后缀名
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// 文件MD5
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// 标识
        /// </summary>
        public string Sign
        {
            // Changes whenever the content changes. For example, main.lua with hash abc gives
            // mainluaabc.
            get => Name.Replace(".", "") + MD5;
        }
    }
}
