/*
 * Holds one colour sample at a pixel position, with the colour stored as an integer.
 */
using Newtonsoft.Json;

namespace GalvaTro.Models.Scripts
{
    public class ColorItem
    {
        [JsonProperty("x")]
        public int X { get; set; }
        [JsonProperty("y")]
        public int Y { get; set; }
        [JsonProperty("color")]
        public int Color { get; set; }
    }
}
