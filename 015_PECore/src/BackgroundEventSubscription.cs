/*
 * Event subscriptions that run their handler on the thread pool through Task.Run, with and without
 * a payload. The publisher returns without waiting, and separate handlers may run in parallel and
 * in any order.
 */
using System;
using System.Threading.Tasks;

namespace PECore
{
    /// <summary>
    /// Provides a <see cref="EventSubscription{TPayload}"/>that invokes an action on a background context.
    /// </summary>
    public class BackgroundEventSubscription : EventSubscription
    {
        public BackgroundEventSubscription(IDelegateReference actionReference)
            : base(actionReference)
        { 
        }

        public override void InvokeAction(System.Action action)
        {
            System.Threading.Tasks.Task.Run(action);
        }
    }

    /// <summary>
    /// Provides a <see cref="EventSubscription{TPayload}"/>that invokes an action with a specific payload on a background context.
    /// </summary>
    public class BackgroundEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        public BackgroundEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
            : base(actionReference, filterReference)
        {
        }

        public override void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            // The lambda captures argument, so each call runs with the payload it was published
            // with; an exception from the action stays in the returned task, which is not kept.
            Task.Run(() => action(argument));
        }
    }
}
