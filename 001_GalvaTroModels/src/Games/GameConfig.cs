/*
 * Holds the game settings that build on GameConfigBase: close and shield modes, timed start and
 * stop, merchant and code credentials, the starting task, login and Qu switching, and delays. Many
 * members carry EifIgnore, while all of them keep a JSON key.
 */
using GalvaTro.Models.Eifs;
using Newtonsoft.Json;
using System;

namespace GalvaTro.Models.Games
{
    public class GameConfig : GameConfigBase
    {
        public GameConfig()
        {
        }



        [JsonProperty("closeMode")]
        public CloseMode CloseMode
        {
            get;
            set;
        }
        /// <summary>
        /// 游戏遮挡类型
        /// </summary>
        [JsonProperty("shieldMode")]
        public ShieldMode ShieldMode
        {
            get;
            set;
        }

        [JsonProperty("isAutoUpdate")]
        [Attributes.EifIgnore]
        public bool IsAutoUpdate { get; set; }

        [JsonProperty("codeType")]
        [Attributes.EifIgnore]
        public CodeType CodeType { get; set; }

        [JsonProperty("isTimerStart")]
        [Attributes.EifIgnore]
        public bool IsTimerStart { get; set; }

        /// <summary>
        /// Paired with IsTimerStart; this file only stores the two values and never checks one
        /// against the other.
        /// </summary>
        [JsonProperty("startTime")]
        [Attributes.EifIgnore]
        public DateTime StartTime { get; set; }

        [JsonProperty("isTimerStop")]
        [Attributes.EifIgnore]
        public bool IsTimerStop { get; set; }

        [JsonProperty("stopTime")]
        [Attributes.EifIgnore]
        public DateTime StopTime { get; set; }

        [JsonProperty("merchantNo")]
        [Attributes.EifIgnore]
        public string MerchantNo { get; set; }

        [JsonProperty("merchantKey")]
        [Attributes.EifIgnore]
        public string MerchantKey { get; set; }

        [JsonProperty("merchantUser")]
        [Attributes.EifIgnore]
        public string MerchantUser { get; set; }

        /// <summary>
        /// Written as Models.TaskType because the inherited TaskType property would otherwise hide
        /// the enum type inside this class. New configs start with Lobby.
        /// </summary>
        [JsonProperty("startTaskType")]
        public TaskType StartTaskType { get; set; } = Models.TaskType.Lobby;

        /// <summary>
        /// The JSON key starts with an underscore, unlike the other keys, so stored data must use
        /// "_autoLoginMode".
        /// </summary>
        [JsonProperty("_autoLoginMode")]
        public AutoLoginMode AutoLoginMode { get; set; }

        [JsonProperty("isAutoSwitchQu")]
        public bool IsAutoSwitchQu { get; set; } = true;

        /// <summary>
        /// Both code credentials default to empty strings rather than null.
        /// </summary>
        [JsonProperty("codeAccount")]
        [Attributes.EifIgnore]
        public string CodeAccount { get; set; } = "";

        [JsonProperty("codePassword")]
        [Attributes.EifIgnore]
        public string CodePassword { get; set; } = "";

        /// <summary>
        /// Default delays are 200 and 2000, stored as plain integers with no range check.
        /// </summary>
        [JsonProperty("controlDelayMs")]
        public int ControlDelayMs { get; set; } = 200;

        [JsonProperty("replayDelayMs")]
        public int ReplayDelayMs { get; set; } = 2000;
    }
}
