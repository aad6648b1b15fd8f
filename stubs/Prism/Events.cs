// Stand-in for Prism.Events: an event aggregator whose events keep subscribers and call them on
// Publish, on the publisher's thread, the UI thread or a pool thread as the subscription asks.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        private readonly List<(Delegate Action, ThreadOption Option)> _subscriptions = new();

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption option)
        {
            lock (_subscriptions) _subscriptions.Add((action, option));
            return new SubscriptionToken();
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Action.Equals(action));
        }

        protected void InternalPublish(params object[] args)
        {
            List<(Delegate Action, ThreadOption Option)> list;
            lock (_subscriptions) list = new(_subscriptions);
            foreach (var s in list)
            {
                Action call = () => s.Action.DynamicInvoke(args);
                if (s.Option == ThreadOption.UIThread)
                    OnUIThread(call);
                else if (s.Option == ThreadOption.BackgroundThread)
                    Task.Run(call);
                else
                    call();
            }
        }

        // Kept apart so that publishing on other threads never loads WPF.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnUIThread(Action call)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(call);
            else
                call();
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread)
            => InternalSubscribe(action, threadOption);

        public void Publish() => InternalPublish();
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread)
            => InternalSubscribe(action, threadOption);

        public void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);

        public void Publish(TPayload payload) => InternalPublish(payload);
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                {
                    e = new TEventType();
                    _events[typeof(TEventType)] = e;
                }
                return (TEventType)e;
            }
        }
    }
}
