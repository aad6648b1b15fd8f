/*
 * Stores a version record keyed by script name, on top of BaseDb.
 */
using GalvaTro.Models.Base;
using Newtonsoft.Json;

namespace GalvaTro.Models.Scripts
{
    public class ScriptVersion : BaseDb
    {
        [JsonProperty("scriptName")]
        public string ScriptName { get; set; }
    }
}
