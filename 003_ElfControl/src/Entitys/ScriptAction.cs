namespace ElfControl.Entitys
{
    /// <summary>
    /// One input step: an input type applied at screen point X, Y.
    /// </summary>
    public class ScriptAction
    {
        /// <summary>
        /// 输入操作类型
        /// </summary>
        public InputType Type { get; set; }

        /// <summary>
        /// 横坐标
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// 纵坐标
        /// </summary>
        public int Y { get; set; }
    }
}
