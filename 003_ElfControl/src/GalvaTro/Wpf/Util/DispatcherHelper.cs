using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace GalvaTro.Wpf.Util
{
    /// <summary>
    /// Runs work on the UI thread: on Application.Current's dispatcher when there is one and the
    /// caller is not already on it, else inline on the calling thread (no application, e.g. in
    /// unit tests or before startup).
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action on the UI thread and waits for it to finish.
        /// </summary>
        public static void Invoke(Action action)
        {
            if (action == null) return;
            var dispatcher = GetDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Runs the action with the given argument on the UI thread and waits for it to finish.
        /// </summary>
        public static void Invoke<T>(Action<T> action, T arg)
        {
            if (action == null) return;
            Invoke(() => action(arg));
        }

        /// <summary>
        /// Queues the action on the UI thread without waiting; with no UI dispatcher it runs
        /// inline at once.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            if (action == null) return;
            var dispatcher = GetDispatcher();
            if (dispatcher == null)
            {
                action();
                return;
            }

            dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// The dispatcher of the running application, or null when there is none or it has shut
        /// down. Without the Windows Desktop runtime the callers fail loading WindowsBase first.
        /// </summary>
        private static Dispatcher GetDispatcher()
        {
            try
            {
                var dispatcher = GetApplicationDispatcher();
                if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished) return null;
                return dispatcher;
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is System.IO.FileLoadException || e is TypeLoadException)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher GetApplicationDispatcher()
        {
            return Application.Current?.Dispatcher;
        }
    }
}
