/*
 * Describes a stored script entry for one device type, with recognition settings, a tap point,
 * colour samples and code. IsOpen, IsToast and IsTap default to true, and Sim defaults to 0.9, a
 * fractional similarity unlike the integer similarities in Script and MultiColor.
 */
using GalvaTro.Models.Base;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace GalvaTro.Models.Scripts
{
    public class DynamicScript : BaseDb
    {
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isOpen")]
        public bool IsOpen { get; set; } = true;

        [JsonProperty("isToast")]
        public bool IsToast { get; set; } = true;

        [JsonProperty("isTap")]
        public bool IsTap { get; set; } = true;

        [JsonProperty("tapPoint")]
        public Point TapPoint { get; set; }

        /// <summary>
        /// 相似度
        /// </summary>
        [JsonProperty("sim")]
        public double Sim { get; set; } = 0.9;

        [JsonProperty("colorItems")]
        public List<ColorItem> ColorItems { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("discernType")]
        public DiscernType DiscernType { get; set; }
    }
}
