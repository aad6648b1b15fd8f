/*
 * Describes where a game version file lives. It combines a file name, a type and a StoreType with
 * FTP details, a URL and settings for fetching version info automatically. FtpInfo supplies its
 * own default server, port, user and password, and GameVersion supplies a default FileName.
 */
using GalvaTro.Models.Base;
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class GameVersion : BaseDb
    {
        public GameVersion()
        {
        }

        [JsonProperty("fileName")]
        public string FileName { get; set; } = "110512.tsp";

        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// Nothing here links StoreType to FtpInfo or Url, so both may be set at once, and FtpInfo
        /// and AutoGetVersionInfo are null unless assigned.
        /// </summary>
        [JsonProperty("storeType")]
        public StoreType StoreType { get; set; }

        [JsonProperty("ftpInfo")]
        public FtpInfo FtpInfo { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("autoGetVersionInfo")]
        public AutoGetVersionInfo AutoGetVersionInfo { get; set; }
    }

    public class AutoGetVersionInfo
    {
        public AutoGetVersionInfo()
        {
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// A plain integer with no bounds check, so zero or negative values pass through unchanged.
        /// </summary>
        [JsonProperty("intervalSec")]
        public int IntervalSec { get; set; }
    }

    public class FtpInfo
    {
        public FtpInfo()
        {
        }

        [JsonProperty("server")]
        public string Server { get; set; } = "ftp.example";

        /// <summary>
        /// Defaults to 21, the standard FTP control port.
        /// </summary>
        [JsonProperty("port")]
        public int Port { get; set; } = 21;

        [JsonProperty("user")]
        public string User { get; set; } = "ftpuser";

        [JsonProperty("pwd")]
        public string Pwd { get; set; } = "YOUR_FTP_PASSWORD";
    }
}
