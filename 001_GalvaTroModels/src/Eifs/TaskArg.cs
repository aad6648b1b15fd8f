/*
 * Describes one task request: an operation, a task type, the owning user, an untyped argument and
 * an optional deadline. Copy makes a new TaskArg with the same values, so a request can be changed
 * without touching the original.
 */
using GalvaTro.Models.Datas;
using GalvaTro.Models.Eifs.UserSetting;
using Newtonsoft.Json;
using System;

namespace GalvaTro.Models.Eifs
{
    public class TaskArg
    {
        [JsonProperty("operationType")]
        public TaskOperation OperationType { get; set; }

        [JsonProperty("taskType")]
        public TaskType TaskType { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("arg")]
        public object Arg { get; set; }

        /// <summary>
        /// JsonIgnore means a deserialized TaskArg always has a null TimeOut.
        /// </summary>
        [JsonIgnore]
        public DateTime? TimeOut { get; set; } = null;

        /// <summary>
        /// Arg is copied by reference, so the copy and the original share the same argument object.
        /// </summary>
        public TaskArg Copy()
        {
            return new TaskArg
            { 
                OperationType = this.OperationType,
                TaskType = this.TaskType,
                UserId = this.UserId,
                Arg = this.Arg,
                TimeOut = this.TimeOut
            };
        }
    }
}
