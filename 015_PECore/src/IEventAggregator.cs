using System.Linq;

namespace PECore
{
    /// <summary>
    /// Provides a lightweight publish/subscribe messaging system for contained modules.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Gets an instance of an event object of type <typeparamref name="TEventType"/>. The object is created if one doesn't already exist.
        /// </summary>
        /// <typeparam name="TEventType">The type of event to get. This must inherit from <see cref="EventBase"/>.</typeparam>
        /// <returns>An instance of an event object of type <typeparamref name="TEventType"/>.</returns>
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
