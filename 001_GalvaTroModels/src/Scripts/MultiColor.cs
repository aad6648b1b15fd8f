/*
 * Holds a colour, a text value, a similarity and two coordinate pairs; MultiColorConverter gives
 * it a compact array or string form where a property opts in.
 */
using Newtonsoft.Json;

namespace GalvaTro.Models.Scripts
{
    public class MultiColor
    {
        /// <summary>
        /// 色
        /// </summary>
        [JsonProperty("color")]
        public int Color { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("sim")]
        public int Sim { get; set; }

        [JsonProperty("x1")]
        public int X1 { get; set; }

        [JsonProperty("y1")]
        public int Y1 { get; set; }

        [JsonProperty("x2")]
        public int X2 { get; set; }

        [JsonProperty("y2")]
        public int Y2 { get; set; }
    }
}
