/*
 * A subscriber to an event, held through delegate references. The execution strategy reads the
 * action (and for a payload the filter) each time, and calls InvokeAction, which the background
 * and dispatcher subscriptions override to run the action elsewhere; the base runs it at once on
 * the publisher's thread. A reference whose delegate is gone yields no strategy (null).
 */
using System;

namespace PECore
{
    public class EventSubscription : IEventSubscription
    {
        private readonly IDelegateReference actionReference;

        public EventSubscription(IDelegateReference actionReference)
        {
            if (actionReference == null) throw new ArgumentNullException(nameof(actionReference));
            if (!(actionReference.Target is Action)) throw new ArgumentException("The action must be an Action.", nameof(actionReference));
            this.actionReference = actionReference;
        }

        public SubscriptionToken SubscriptionToken { get; set; }

        public Action Action
        {
            get { return (Action)actionReference.Target; }
        }

        public virtual Action<object[]> GetExecutionStrategy()
        {
            Action action = Action;
            if (action == null) return null;
            return arguments => InvokeAction(action);
        }

        public virtual void InvokeAction(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            action();
        }
    }

    public class EventSubscription<TPayload> : IEventSubscription
    {
        private readonly IDelegateReference actionReference;
        private readonly IDelegateReference filterReference;

        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
        {
            if (actionReference == null) throw new ArgumentNullException(nameof(actionReference));
            if (!(actionReference.Target is Action<TPayload>)) throw new ArgumentException("The action must be an Action<TPayload>.", nameof(actionReference));
            if (filterReference == null) throw new ArgumentNullException(nameof(filterReference));
            if (!(filterReference.Target is Predicate<TPayload>)) throw new ArgumentException("The filter must be a Predicate<TPayload>.", nameof(filterReference));
            this.actionReference = actionReference;
            this.filterReference = filterReference;
        }

        public SubscriptionToken SubscriptionToken { get; set; }

        public Action<TPayload> Action
        {
            get { return (Action<TPayload>)actionReference.Target; }
        }

        public Predicate<TPayload> Filter
        {
            get { return (Predicate<TPayload>)filterReference.Target; }
        }

        /// <summary>
        /// The payload is the first argument, or default when none is given; the action runs only
        /// when the filter accepts it.
        /// </summary>
        public virtual Action<object[]> GetExecutionStrategy()
        {
            Action<TPayload> action = Action;
            Predicate<TPayload> filter = Filter;
            if (action == null || filter == null) return null;
            return arguments =>
            {
                TPayload argument = default(TPayload);
                if (arguments != null && arguments.Length > 0 && arguments[0] != null)
                    argument = (TPayload)arguments[0];
                if (filter(argument)) InvokeAction(action, argument);
            };
        }

        public virtual void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            action(argument);
        }
    }
}
