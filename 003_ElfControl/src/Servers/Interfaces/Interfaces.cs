using ElfControl.Entitys;
using System.Collections.Generic;

namespace ElfControl.Servers.Interfaces
{
    public class EifFilesDto
    {
        public bool ret { get; set; }
        public string Root { get; set; }
        public string Path { get; set; }
        public List<string> Dirs { get; set; }
        public List<string> Files { get; set; }
    }
    public class EifControlDto
    {
        public EifInputDto input { get; set; }
    }
    /// <summary>
    /// This is a struct, so an unset input on EifControlDto holds zero coordinates, zero state,
    /// null text and the default type rather than null.
    /// </summary>
    public struct EifInputDto
    {
        public InputType type { get; set; }
        public int x { get; set; }
        public int y { get; set; }
        public int state { get; set; }
        public string text { get; set; }
    }
}
