using System;

namespace GalvaTro.Models.Attributes
{
    /// <summary>
    /// 标记不参与接口传输的属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EifIgnoreAttribute : Attribute
    {
    }
}
