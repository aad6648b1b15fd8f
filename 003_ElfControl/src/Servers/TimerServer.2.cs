using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElfControl.Servers {
    /// <summary>
    /// Runs registered jobs from one background loop, which the static constructor starts the first
    /// time the type is used.
    /// </summary>
    public class TimerServer {
        private enum ActionTimeType {
            Look,
            OnceTimer
        }

        private class ActionTime {
            public int                Total { get; set; }
            public int                Index { get; set; }
            public Action             Action { get; set; }
            public DateTime           RunDateTime { get; set; }
            public ActionTimeType     Type { get; set; } = ActionTimeType.Look;
        }

        /// <summary>
        /// Shared with callers on other threads; every change to it happens under a lock on the
        /// list itself.
        /// </summary>
        private static readonly List<ActionTime> Actions = new();

        static TimerServer() {
            RuntimeData.SystemTime = DateTime.Now;
            Task.Factory.StartNew(() => {
                while (true) {
                    Thread.Sleep(600);
                    RuntimeData.SystemTime = RuntimeData.SystemTime.AddSeconds(1);
                    // Count is read outside the lock only to skip locking when nothing is
                    // registered.
                    if (Actions.Count > 0) {
                        lock (Actions) {
                            // Jobs run while the lock is held, so a slow job delays all others and
                            // blocks other threads from adding jobs. A job that adds one from its
                            // own callback re-enters the lock, and the new job is reached in this
                            // same pass because Count is read again each time.
                            for (var x = 0; x < Actions.Count; x++) {
                                var action = Actions[x];
                                switch (action.Type) {
                                    case ActionTimeType.Look:
                                        // This counts loop passes, not seconds. With Total 5 and
                                        // Index 0, the job runs on the fifth pass and then starts
                                        // again from 0. A Total of 1 or less runs it every pass.
                                        action.Index++;
                                        if (!(action.Index < action.Total)) {
                                            action.Index = 0;
                                            try {
                                                action.Action?.Invoke();
                                            }
                                            catch (Exception ex) {
                                                Console.WriteLine(ex);
                                            }
                                        }
                                        break;
                                    case ActionTimeType.OnceTimer:
                                        // Compared against the wall clock, not SystemTime.
                                        if (DateTime.Now > action.RunDateTime) {
                                            try {
                                                action.Action?.Invoke();
                                            }
                                            catch (Exception ex) {
                                                Console.WriteLine(ex);
                                            }
                                            finally {
                                                // Removal in finally drops the job even when it
                                                // throws, so it is never retried. x-- keeps the next
                                                // job, shifted into this slot, from being skipped.
                                                Actions.RemoveAt(x);
                                                x--;
                                            }
                                        }
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                        }
                    }
                }
                // ReSharper disable once FunctionNeverReturns
            }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// sec is the number of passes between runs and index is the starting count. For example,
        /// index = sec - 1 runs the job on the first pass.
        /// </summary>
        public static void AddSecAction(Action action, int sec = 1, int index = 0) {
            lock (Actions) {
                Actions.Add(new ActionTime {
                    Action = action,
                    Index  = index,
                    Total  = sec,

                });
            }
        }

        public static void AddTimerActionOnce(DateTime dateTime, Action action) {
            lock (Actions) {
                Actions.Add(new ActionTime {
                    Action      = action,
                    RunDateTime = dateTime,
                    Type        = ActionTimeType.OnceTimer
                });
            }
        }
    }
}
