using LiteDB;

namespace ElfControl.Entitys
{
    /// <summary>
    /// 脚本动作
    /// </summary>
    public class ScriptAction
    {
        /// <summary>
        /// 动作类型
        /// </summary>
        public InputType Type { get; set; }

        /// <summary>
        /// X坐标
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Y坐标
        /// </summary>
        public int Y { get; set; }
    }
}
