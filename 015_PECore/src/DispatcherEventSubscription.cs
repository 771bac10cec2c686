/*
 * Event subscriptions that run their handler by posting it to a SynchronizationContext instead of
 * calling it directly, with and without a payload. Post queues the call and returns at once, so
 * the publisher does not wait for the handler to finish.
 */
using System;
using System.Threading;

namespace PECore
{
    /// <summary>
    /// Provides a <see cref="EventSubscription{TPayload}"/> that invokes an action on the user interface thread.
    /// </summary>
    public class DispatcherEventSubscription : EventSubscription
    {
        private readonly SynchronizationContext syncContext;

        public DispatcherEventSubscription(IDelegateReference actionReference, SynchronizationContext context)
            : base(actionReference)
        {
            syncContext = context;
        }

        public override void InvokeAction(System.Action action)
        {
            syncContext.Post(delegate { action(); }, null);
        }
    }

    /// <summary>
    /// Provides a <see cref="EventSubscription{TPayload}"/>that invokes an action with a specific payload on the user interface thread.
    /// </summary>
    public class DispatcherEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        private readonly SynchronizationContext syncContext;

        public DispatcherEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference, SynchronizationContext context)
            : base(actionReference, filterReference)
        {
            syncContext = context;
        }

        public override void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            // The payload travels as Post's state argument and is cast back to TPayload when the
            // queued callback runs.
            syncContext.Post(delegate(object state) { action((TPayload)state); }, argument);
        }
    }
}
