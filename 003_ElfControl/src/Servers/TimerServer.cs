/*
 * Runs registered callbacks on one background loop started by the static constructor, which also
 * seeds RuntimeData.SystemTime from the clock and adds one second to it on every pass. Callers
 * register work with AddSecAction, which fires every sec passes, or with AddTimerActionOnce, which
 * fires once after a wall-clock time and is then dropped. Both methods add to the shared Actions
 * list under a lock on that list, and the loop holds the same lock while it walks the list.
 * Callbacks therefore run one after another on the loop thread, and a slow one delays all the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElfControl.Servers
{
    public class TimerServer
    {
        /// <summary>
        /// Shared by the loop and both Add methods; items are added, read and removed only while
        /// this list is locked.
        /// </summary>
        private static readonly List<ActionTime> Actions;

        static TimerServer()
        {
            Actions = new List<ActionTime>();
            RuntimeData.SystemTime = DateTime.Now;
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // Each pass sleeps 600 ms and then adds one whole second, so SystemTime counts
                    // loop passes rather than measured real time.
                    Thread.Sleep(600);
                    RuntimeData.SystemTime = RuntimeData.SystemTime.AddSeconds(1);

                    if (Actions.Count > 0)
                    {
                        lock (Actions)
                        {
                            for (var i = 0; i < Actions.Count; i++)
                            {
                                var action = Actions[i];
                                switch (action.Type)
                                {
                                    case ActionTimeType.Loop:
                                        // Index counts passes, and when it reaches Total the
                                        // callback runs and the count restarts at zero. For
                                        // example, sec = 3 with index 0 fires on passes 3, 6 and
                                        // 9, while a starting index of 2 makes only the first wait
                                        // one pass.
                                        action.Index += 1;
                                        if (action.Index >= action.Total)
                                        {
                                            action.Index = 0;
                                            try
                                            {
                                                // Exceptions are caught per callback, so a failing
                                                // action neither ends the loop thread nor stops the
                                                // remaining items from running.
                                                action.Action?.Invoke();
                                            }
                                            catch (Exception e)
                                            {
                                                Console.WriteLine(e);
                                            }
                                        }

                                        break;

                                    case ActionTimeType.OnceTimer:
                                        // One-shot items are compared with the real clock, not
                                        // with SystemTime.
                                        var now = DateTime.Now;
                                        if (now > action.RunDateTime)
                                        {
                                            try
                                            {
                                                action.Action?.Invoke();
                                            }
                                            catch (Exception e)
                                            {
                                                Console.WriteLine(e);
                                            }
                                            finally
                                            {
                                                // The item is removed in finally, so it is dropped
                                                // even when its callback throws. Stepping i back
                                                // keeps the item that shifts into this slot from
                                                // being skipped.
                                                Actions.RemoveAt(i);
                                                i--;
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
            }, TaskCreationOptions.LongRunning);
        }

        private enum ActionTimeType
        {
            Loop = 0,
            OnceTimer = 1
        }

        /// <summary>
        /// sec is the number of loop passes between runs, and any value of 1 or less fires on every
        /// pass.
        /// </summary>
        public static void AddSecAction(Action action, int sec = 1, int index = 0)
        {
            lock (Actions)
            {
                Actions.Add(new ActionTime
                {
                    Action = action,
                    Index = index,
                    Total = sec,
                    Type = ActionTimeType.Loop
                });
            }
        }

        public static void AddTimerActionOnce(DateTime dateTime, Action action)
        {
            lock (Actions)
            {
                Actions.Add(new ActionTime
                {
                    Action = action,
                    RunDateTime = dateTime,
                    Type = ActionTimeType.OnceTimer
                });
            }
        }

        private class ActionTime
        {
            public int Total { get; set; }
            public int Index { get; set; }

            public Action Action { get; set; }

            public DateTime RunDateTime { get; set; }

            public ActionTimeType Type { get; set; } = ActionTimeType.Loop;
        }
    }
}
