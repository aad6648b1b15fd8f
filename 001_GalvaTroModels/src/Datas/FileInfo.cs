/*
 * Stored record of a file's Name and its Size as a long. It shares its name with
 * System.IO.FileInfo, so code that imports both namespaces must qualify it.
 */
using GalvaTro.Models.Base;
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class FileInfo : BaseDb
    {
        public FileInfo()
        {
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }
    }
}
