/*
 * Supplies a fixed table of keyword-to-URL pairs, each pointing at a version.json file under one
 * shared host.
 */
using System.Collections.Generic;

namespace GalvaTro.Models.Scripts
{
    public class ScriptSource
    {
        public string Keyword { get; set; }

        public string Url { get; set; }
    }


    public static class ScriptSourceFactory
    {
        /// <summary>
        /// Builds a new list of nine entries on each call, so changes made to one list do not carry
        /// into later calls. Each Url joins the shared host prefix to a per-keyword folder ending
        /// in version.json.
        /// </summary>
        public static List<ScriptSource> GetList()
        {
            var domain = "http://203.0.113.10";

            return new List<ScriptSource>()
            {
                new ScriptSource(){Keyword = "冒险王" , Url =  domain + "/maoxian/version.json" },
                new ScriptSource(){Keyword = "一刀传世",Url = domain +"/yidao/version.json"},
                new ScriptSource(){Keyword = "一刀传世2021",Url = domain +"/yidao2021/version.json"},
                new ScriptSource(){Keyword = "冰雪复古", Url = domain + "/bxfg/version.json"},
                new ScriptSource(){Keyword = "传奇世界", Url = domain + "/cqsj/version.json"},
                new ScriptSource(){Keyword = "秦时明月", Url = domain + "/qsmy/version.json"},
                new ScriptSource(){Keyword = "正统传奇", Url = domain + "/ztcq/version.json"},
                new ScriptSource(){Keyword = "原始传奇", Url = domain + "/yscq/version.json"},
                new ScriptSource(){Keyword = "魔龙与消除", Url = domain + "/miti/version.json"},
            };
        }

    }
}
