/*
 * Declares three property holders with no behaviour: two pair a string-keyed object dictionary
 * with a specialty string, and one holds two strings.
 */
using System;
using System.Collections.Generic;

namespace ElfControl.Servers.TouchSprite
{
    public class UIConfigData
    {
        public bool IsSync { get; set; }
        /// <summary>
        /// Entries are untyped Object values, so readers must cast them; until assigned, the
        /// property is null.
        /// </summary>
        public Dictionary<String, Object> Data { get; set; }
        public String SpecialtyConfig { get; set; }
        public String SpecialtyId { get; set; }
    }

    public class UIConfig
    {
        public Dictionary<String, Object> ConfigDictionary { get; set; }
        public String SpecialtyConfig { get; set; }
    }

    public class ShowUICfg
    {
        public String name { get; set; }
        public string content { get; set; }
    }
}
