using System;
using System.Collections.Generic;
using System.Threading;
using Serilog;

namespace GalvaTro.Util
{
    public static class DateTimeHelper
    {
        private static readonly Dictionary<string, Timer> Timers = new Dictionary<string, Timer>();

        /// <summary>
        /// Runs the action on the thread pool every <paramref name="span"/>, first at once when
        /// <paramref name="runNow"/> is true, else after one span. A second call with the same
        /// name replaces the earlier schedule. An exception from the action is logged and the
        /// schedule goes on.
        /// </summary>
        public static void RunSpan(string name, Action action, TimeSpan span, bool runNow = false)
        {
            if (action == null) return;
            var timer = new Timer(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.ForContext("SourceContext", nameof(DateTimeHelper)).Error(e, "{Name}", name);
                }
            }, null, runNow ? TimeSpan.Zero : span, span);

            lock (Timers)
            {
                if (Timers.TryGetValue(name ?? string.Empty, out var old)) old.Dispose();
                Timers[name ?? string.Empty] = timer;
            }
        }
    }
}
