/*
 * Base of the events that EventAggregator hands out; each receives the synchronization context of
 * the thread that built the aggregator.
 */
using System.Threading;

namespace PECore
{
    public abstract class EventBase
    {
        public SynchronizationContext SynchronizationContext { get; set; }
    }
}
