using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElfControl.Entitys
{
    /// <summary>
    /// A script's settings UI (JSON form): Params holds the pages; Type tells which form it was read from.
    /// </summary>
    public class ElfConfig
    {
        public VerType Type { get; set; }
        public ElfParams Params { get; set; }
    }

    public class ElfParams
    {
        public string id { get; set; }
        public string width { get; set; }
        public string height { get; set; }
        /// <summary>Page titles, comma separated, one per page.</summary>
        public string titles { get; set; }
        public List<List<ElfPage>> pages { get; set; }
    }

    /// <summary>
    /// One control of a settings page: Label, Edit, RadioGroup, CheckBoxGroup or ComboBox.
    /// </summary>
    public class ElfPage
    {
        public string type { get; set; }
        public string id { get; set; }
        public string text { get; set; }
        public string prompt { get; set; }
        public string size { get; set; }
        public string align { get; set; }
        public string color { get; set; }
        public string row { get; set; }
        public string list { get; set; }
        public string select { get; set; }
    }

    /// <summary>
    /// The older one-page form: Params.pages is a single list of controls.
    /// </summary>
    public class ElfConfigV1
    {
        public ElfParamsV1 Params { get; set; }

        public ElfConfig ToElfConfig()
        {
            if (Params == null) return new ElfConfig();
            return new ElfConfig
            {
                Params = new ElfParams
                {
                    id = Params.id,
                    width = Params.width,
                    height = Params.height,
                    titles = Params.titles,
                    pages = new List<List<ElfPage>> { Params.pages ?? new List<ElfPage>() }
                }
            };
        }
    }

    public class ElfParamsV1
    {
        public string id { get; set; }
        public string width { get; set; }
        public string height { get; set; }
        public string titles { get; set; }
        public List<ElfPage> pages { get; set; }
    }
}
