using GalvaTro.Models.Base;
using GalvaTro.Models.JsonConverters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace GalvaTro.Models.Scripts
{
    /// <summary>
    /// 脚本类
    /// </summary>
    public class Script : BaseDb
    {
        /// <summary>
        /// 脚本名称
        /// </summary>
        [JsonProperty("scriptName")]
        public string ScriptName { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }


        /// <summary>
        /// 是否打开
        /// </summary>
        [JsonProperty("isOpen")]
        public bool IsOpen { get; set; } = true;

        /// <summary>
        /// 点击位置
        /// </summary>
        [JsonProperty("pos")]
        [JsonConverter(typeof(ArrayPointConverter))]
        public Point Pos { get; set; }

        /// <summary>
        /// 点击偏移量
        /// </summary>
        [JsonProperty("offset")]
        [JsonConverter(typeof(ArrayPointConverter))]
        public Point Offset { get; set; }

        /// <summary>
        /// 多点色
        /// </summary>
        [JsonProperty("color")]
        [JsonConverter(typeof(ColorItemConverter))]
        public List<ColorItem> ColorItems { get; set; }

        /// <summary>
        /// 单点色
        /// </summary>
        [JsonProperty("mcolor")]
        [JsonConverter(typeof(MultiColorConverter))]
        public MultiColor MultiColor { get; set; }

        /// <summary>
        /// 相似度
        /// </summary>

        [JsonProperty("sim")]
        public int? Sim { get; set; } = 95;

        /// <summary>
        /// 朝向（0初始方向 1右转90度 2右转180度 3右转270度）
        /// </summary>

        [JsonProperty("ori")]
        public int? Ori { get; set; }


        /// <summary>
        /// 查找反转
        /// </summary>

        [JsonProperty("reversal")]
        public bool Reversal { get; set; }

        /// <summary>
        /// 查找动态
        /// </summary>

        [JsonProperty("animation")]
        public bool Animation { get; set; }

        /// <summary>
        /// 点击次数
        /// </summary>

        [JsonProperty("tapCount")]
        public int? TapCount { get; set; }

        /// <summary>
        /// 检测下一步骤
        /// </summary>

        [JsonProperty("autoCheck")]
        public bool AutoCheck { get; set; }
    }
}
