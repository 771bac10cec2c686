/*
 * Hands out one shared event object per event type, created on first request, so every caller
 * asking for the same type gets the same instance. Each new event receives the synchronization
 * context that was current when the aggregator was built.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PECore
{
    /// <summary>
    /// This class allows decoupled communication between publishers and subscribers.
    /// Publishers can send events to subscribers via the PubSubEvent class.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        /// <summary>
        /// Captured from the thread that constructs the aggregator; it is null on a thread with no
        /// context.
        /// </summary>
        private readonly SynchronizationContext syncContext = SynchronizationContext.Current;

        /// <summary>
        /// Gets an instance of a <see cref="PubSubEvent"/> object based on the type specified.
        /// </summary>
        /// <typeparam name="TEventType">The type of event to get.This must inherit from <see cref="PubSubEvent"/>.</typeparam>
        /// <returns>A <see cref="PubSubEvent"/> object.</returns>
        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            // The lock makes the check and the creation one step, so two threads asking for a new
            // type at the same time still share one instance.
            lock (events)
            {
                EventBase existingEvent = null;
                if (!events.TryGetValue(typeof(TEventType), out existingEvent))
                {
                    TEventType newEvent = new TEventType();
                    newEvent.SynchronizationContext = syncContext;
                    events[typeof(TEventType)] = newEvent;
                    return newEvent;
                }
                return (TEventType)existingEvent;
            }
        }
    }
}
