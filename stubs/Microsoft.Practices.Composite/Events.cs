// Stand-in for the event aggregator of Prism 2 / Composite Application Library
// (Microsoft.Practices.Composite.dll and Microsoft.Practices.Composite.Presentation.dll),
// not served by NuGet. Only the members the callers use: one event object per event type,
// published synchronously to its subscribers on the publisher's thread.
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Microsoft.Practices.Composite.Events
{
    /// <summary>
    /// Hands out the single instance of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Base of all events held by the aggregator.
    /// </summary>
    public abstract class EventBase
    {
    }

    /// <summary>
    /// Keeps one event object per event type, created on first request.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _Events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_Events)
            {
                EventBase existing;
                if (!_Events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _Events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    /// <summary>
    /// An event with a payload; Publish calls every subscribed action in order of subscription.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _Subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Keeps a strong reference to the action and returns nothing, whereas Prism holds it
        /// weakly by default and returns a subscription token.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (_Subscribers)
            {
                _Subscribers.Add(action);
            }
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_Subscribers)
            {
                _Subscribers.Remove(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_Subscribers)
            {
                subscribers = _Subscribers.ToArray();
            }
            foreach (Action<TPayload> subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }
}
