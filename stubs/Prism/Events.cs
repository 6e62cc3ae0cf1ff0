// Stand-in for Prism.Core (Prism.Events): only the members this program calls.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : new();
    }

    /// <summary>
    /// Holds one event object per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            object found;
            if (!events.TryGetValue(typeof(TEvent), out found))
            {
                found = new TEvent();
                events.Add(typeof(TEvent), found);
            }
            return (TEvent)found;
        }
    }

    /// <summary>
    /// An event with a payload; Publish calls every subscriber in the order they subscribed.
    /// </summary>
    public class PubSubEvent<TPayload>
    {
        readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            foreach (var subscriber in subscribers.ToArray())
            {
                subscriber(payload);
            }
        }
    }
}
