/*
 * Script source kinds, local script or remote source, with Chinese Descriptions.
 */
using System.ComponentModel;

namespace ElfControl.Entitys
{
    public enum ElfScriptType
    {
        [Description("本地脚本")]
        Local,
        [Description("远程源")]
        NetWork,
    }
}
