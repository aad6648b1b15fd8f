/*
 * Captures a file's path parts and MD5 once, in the constructor, so later changes to the file are
 * not reflected.
 */
using GalvaTro.Util;
using System.IO;

namespace ElfControl.Entitys
{
    public class LuaFile
    {
        public LuaFile(string fullName)
        {
            FullName = fullName;
            Name = Path.GetFileName(fullName);
            Extension = Path.GetExtension(fullName);
            MD5 = MD5Helper.GetMD5HashFromFile(fullName);
        }
        public string FullName { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string MD5 { get; set; }
        /// <summary>
        /// Sign joins the name with its dots removed to the hash, so "main.lua" gives "mainlua"
        /// followed by the MD5.
        /// </summary>
        public string Sign { get => Name.Replace(".", "") + MD5; }
    }
}
