using System.Collections.Generic;
using System.Linq;
using GalvaTro.Models.Base;
using ElfControl.Servers.TouchSprite;

namespace ElfControl.Entitys
{
    /// <summary>
    /// A saved configuration for one script: dropping checked devices on it gives them its Config.
    /// </summary>
    public class ConfigPlan : DtoDomain
    {
        public string Name
        {
            get => GetProperty(() => Name);
            set => SetProperty(() => Name, value);
        }

        public string ScriptId { get; set; }

        public Dictionary<string, object> Config { get; set; }

        public int ConfigHashCode { get; set; }

        public string SpecialtyConfig { get; set; }

        public string SpecialtyId { get; set; }

        /// <summary>
        /// Merges the script's current UI defaults into Config, as ElfInfo.RefreshConfig does.
        /// </summary>
        public void RefreshConfig()
        {
            var json = RuntimeData.Scripts.FirstOrDefault(x => x.Id == ScriptId)?.UIContent;
            if (Config == null || string.IsNullOrWhiteSpace(json))
                return;
            var hash = ElfConfigServer.DiffDefaultConfig(json, Config, ConfigHashCode);
            if (hash != 0)
                ConfigHashCode = hash;
        }

        public void DeletePlan()
        {
            RuntimeData.ConfigPlans.Remove(this);
        }
    }
}
