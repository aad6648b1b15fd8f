using System;
using System.Threading;

namespace GalvaTro.Models.Datas
{
    /// <summary>
    /// 单例，首次使用时通过无参构造（可为非公开）创建
    /// </summary>
    public class SingleInstance<TInstance> where TInstance : class
    {
        private static readonly Lazy<TInstance> _instance = new Lazy<TInstance>(
            () => (TInstance)Activator.CreateInstance(typeof(TInstance), true),
            LazyThreadSafetyMode.ExecutionAndPublication);

        public static TInstance Instance => _instance.Value;
    }
}
