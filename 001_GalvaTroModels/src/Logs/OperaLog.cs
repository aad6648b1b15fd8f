/*
 * Holds an operation log entry that snapshots a user's id, parent id, account and state together
 * with a message, stored through BaseDb.
 */
using GalvaTro.Models.Base;
using GalvaTro.Models.Datas;
using GalvaTro.Models.Users;
using Newtonsoft.Json;

namespace GalvaTro.Models.Logs
{
    public class OperaLog : BaseDb
    {
        public OperaLog()
        {

        }

        /// <summary>
        /// Copies the user's fields at call time and stamps the current local time; LogType stays
        /// at its default. A null user throws when Pid is read.
        /// </summary>
        public OperaLog(UserData user, string msg)
        {
            this.UserUser = user;
            this.Pid = user.Pid;
            this.DateTime = System.DateTime.Now;
            this.UserId = user.Id;
            this.Account = user.Account;
            this.State = user.State;
            this.Msg = msg;
        }

        /// <summary>
        /// Get-only, so only the user constructor sets it. JSON ignores it, and the parameterless
        /// constructor leaves it null.
        /// </summary>
        [JsonIgnore]
        public UserData UserUser { get; }

        /// <summary>
        /// 创建者
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Pid
        /// </summary>
        [JsonProperty("pid")]
        public string Pid { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        [JsonProperty("account")]
        public string Account { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty("state")]
        public UserState State { get; set; }

        /// <summary>
        /// 日志类型
        /// </summary>
        [JsonProperty("logType")]
        public LogType LogType { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

    }
}
