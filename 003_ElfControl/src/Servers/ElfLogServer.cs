/*
 * Keeps an in-memory log of device messages with a single live listener. Add appends an entry,
 * trims the list and then notifies the action set by AddEvent. QueryAll returns either the whole
 * list or a filtered copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ElfControl.Servers
{
    public class ElfLog
    {
        public DateTime Time { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Content { get; set; }

        public override string ToString()
        {
            // Alias is shown when set, otherwise Name.
            return $"{Time:HH:mm:ss} [{Alias??Name}] ：{Content}";
        }
    }
    public static class ElfLogServer
    {
        private static readonly List<ElfLog> ElfLogs = new List<ElfLog>();

        private static Action<ElfLog> NewLogAction { get; set; }

        /// <summary>
        /// Replaces any earlier listener rather than adding another.
        /// </summary>
        public static void AddEvent(Action<ElfLog> action)
        {
            NewLogAction = action;
        }

        public static void ClearEvent()
        {
            NewLogAction = null;
        }

        public static void Add(ElfLog log)
        {
            // Once more than 1000 entries exist, the oldest 500 are dropped before adding: 1001
            // entries become 501, then 502 after this add.
            if (ElfLogs.Count > 1000)
            {
                ElfLogs.RemoveRange(0, 500);
            }
            ElfLogs.Add(log);
            //通知实时记录
            NewLogAction?.Invoke(log);
        }

        public static void Clear()
        {
            ElfLogs.Clear();
        }

        public static List<ElfLog> QueryAll()
        {
            // Returns the live list, so callers see later adds, trims and clears.
            return ElfLogs;
        }

        public static List<ElfLog> QueryAll(Expression<Func<ElfLog, bool>> where)
        {
            // The expression is compiled on every call, and the result is a new list.
            return ElfLogs.Where(where.Compile()).ToList();
        }
    }
}
