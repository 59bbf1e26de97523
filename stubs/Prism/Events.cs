// Stand-in for Prism (Prism.Events), written from its callers: events that subscribers get on the
// publisher's thread, the UI thread or a background thread, optionally filtered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public abstract class EventBase
    {
        private readonly List<(ThreadOption Option, Action<object> Action)> _subscriptions =
            new List<(ThreadOption, Action<object>)>();

        /// <summary>
        /// The UI thread's context, that UIThread subscribers are called on.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        protected void InternalSubscribe(ThreadOption option, Action<object> action)
        {
            lock (_subscriptions)
                _subscriptions.Add((option, action));
        }

        protected void InternalPublish(object payload)
        {
            List<(ThreadOption Option, Action<object> Action)> subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.ToList();
            foreach (var subscription in subscriptions)
            {
                switch (subscription.Option)
                {
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => subscription.Action(payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => subscription.Action(payload));
                        break;
                    default:
                        subscription.Action(payload);
                        break;
                }
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// keepSubscriberReferenceAlive is ignored and every subscriber is held strongly; Prism
        /// holds it weakly when the flag is false.
        /// </summary>
        public void Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread,
            bool keepSubscriberReferenceAlive = false) =>
            InternalSubscribe(threadOption, _ => action());

        public void Publish() => InternalPublish(null);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
            bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null) =>
            InternalSubscribe(threadOption, payload =>
            {
                // The filter runs on the subscriber's thread in this stub, where Prism evaluates
                // it on the publisher's thread before dispatching.
                if (filter == null || filter((TPayload)payload))
                    action((TPayload)payload);
            });

        public void Publish(TPayload payload) => InternalPublish(payload);
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// One instance of each event type; UIThread subscribers run in the synchronization context of
    /// the thread that made the aggregator.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _context };
                    _events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }
}
