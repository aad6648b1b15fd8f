/*
 * Abstract base for every account record, holding the identity, remark, state, error text and
 * simulator link that all of them share. It derives from InfoBase, so each account also carries a
 * UserId and the members of BaseDb.
 */
using GalvaTro.Models.Attributes;
using GalvaTro.Models.Eifs;
using GalvaTro.Models.Games;
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public abstract class AccountDataBase : InfoBase
    {
        protected AccountDataBase()
        {

        }

        [JsonProperty("account")]
        public string Account { get; set; }

        [JsonProperty("remark")]
        public string Remark { get; set; }

        
        /// <summary>
        /// Typed as AccountState here, while GameAccountData declares its own string State under
        /// the same "state" key.
        /// </summary>
        [JsonProperty("state")]
        public AccountState State { get; set; }

        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }

        [JsonProperty("simulatorName")]
        public string SimulatorName { get; set; }

        [JsonProperty("simId")]
        public string SimulatorId { get; set; }
    }

}
