using System;
using System.Diagnostics;
using Serilog;

namespace GalvaTro.Util
{
    /// <summary>
    /// Times a block: <c>using (WatchHelper.BeginWatch(this, "Init ..."))</c> writes the elapsed
    /// milliseconds to the debug log when the block ends.
    /// </summary>
    public static class WatchHelper
    {
        /// <param name="owner">The object timing the block; its type names the log source.</param>
        /// <param name="name">What is timed.</param>
        public static IDisposable BeginWatch(object owner, string name)
        {
            return new Watch(owner, name);
        }

        private sealed class Watch : IDisposable
        {
            private readonly object _owner;
            private readonly string _name;
            private readonly Stopwatch _stopwatch;
            private bool _disposed;

            public Watch(object owner, string name)
            {
                _owner = owner;
                _name = name;
                _stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                if (_disposed) return;
                _disposed = true;
                _stopwatch.Stop();
                var source = _owner?.GetType().FullName ?? nameof(WatchHelper);
                Log.ForContext("SourceContext", source)
                    .Debug("{Name} 耗时 {Elapsed}ms", _name, _stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
