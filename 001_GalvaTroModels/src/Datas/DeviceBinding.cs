/*
 * Maps a numbered device range to settings, either as a named range or as the default entry when
 * no valid bounds are set. DeviceQuBinding adds a Qu value to that range. RefreshDevices has to
 * run after the bounds change, because Devices is not serialized and is only filled there.
 */
using GalvaTro.Models.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace GalvaTro.Models.Datas
{
    public class DeviceQuBinding : DeviceBinding
    {
        public DeviceQuBinding()
        {
        }

        [JsonProperty("qu")]
        [EifIgnore]
        public string Qu { get; set; }
    }

    public class DeviceBinding : InfoBase
    {
        public DeviceBinding()
        {
        }

        [JsonProperty("deviceStart")]
        [EifIgnore]
        public int DeviceStart { get; set; }

        [JsonProperty("deviceEnd")]
        [EifIgnore]
        public int DeviceEnd { get; set; }

        [JsonProperty("isDefault")]
        [EifIgnore]
        public bool IsDefault { get; set; }

        [JsonProperty("name")]
        [EifIgnore]
        public string Name
        {
            get
            {
                // A bound of zero or less on either end means the default configuration, so the
                // fixed label is returned instead of a range.
                if (DeviceStart <= 0 || DeviceEnd <= 0)
                {
                    return "默认配置";
                }

                // For example, DeviceStart 3 and DeviceEnd 7 give "3 - 7". The property has no
                // setter, so it is written to JSON but ignored when reading.
                return $"{DeviceStart} - {DeviceEnd}";
            }
        }
        
        [JsonIgnore]
        [EifIgnore]
        public List<int> Devices { get; set; }

        [JsonProperty("remark")]
        [EifIgnore]
        public string Remark { get; set; }



        /// <summary>
        /// Returns this so the call can be chained right after deserialization.
        /// </summary>
        public DeviceBinding RefreshDevices()
        {
            // The range is inclusive: bounds 3 and 7 give a count of 7 - 3 + 1 = 5, so [3, 4, 5,
            // 6, 7]; equal bounds give a single device. If start exceeds end, Devices keeps its
            // old value, which may be null.
            if (DeviceStart <= DeviceEnd)
            {
                Devices = Enumerable.Range(DeviceStart, DeviceEnd - DeviceStart + 1).ToList();
            }

            return this;
        }
    }
}
