/*
 * Groups named integer values under a numeric Key, so a set of choices can be sent as JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalvaTro.Models.Datas
{
    public class EnumInfo
    {
        /// <summary>
        /// This is the only constructor, so Newtonsoft builds instances through it and matches its
        /// name and value parameters to the JSON keys.
        /// </summary>
        public EnumInfo(string name, int value)
        {
            Name = name;
            Value = value;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }

    public class EnumPackage
    {
        public EnumPackage()
        {
        }

        [JsonProperty("key")]
        public int Key { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until assigned or read from JSON.
        /// </summary>
        [JsonProperty("infos")]
        public List<EnumInfo> Infos { get; set; }
    }
}
