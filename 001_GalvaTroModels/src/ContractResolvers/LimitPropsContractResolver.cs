/*
 * Filters the properties Json.NET would serialize or deserialize for a type down to a given list
 * of names, either keeping only those names or dropping them, by overriding the contract
 * resolver's property creation step.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaTro.Models.ContractResolvers
{
    /// <summary>
    /// DefaultContractResolver 类
    /// </summary>
    public class LimitPropsContractResolver : DefaultContractResolver
    {
        private readonly string[] _props;

        private readonly bool _retain;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="props">属性</param>
        /// <param name="retain">是否保留指定属性，默认保留</param>
        public LimitPropsContractResolver(string[] props, bool retain = true)
        {
            _props = props;
            _retain = retain;
        }

        /// <summary>
        /// Matches on PropertyName, the JSON name after any JsonProperty rename, using exact
        /// case-sensitive comparison; with retain set and an empty list, no property survives.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization)
            .Where(p =>
            {
                if (_retain)
                    return _props.Contains(p.PropertyName);
                else
                    return !_props.Contains(p.PropertyName);
            })
            .ToList();
        }
    }
}
