namespace PECore
{
    /// <summary>
    /// Holds information about a subscriber to a certain <see cref="EventBase"/>.
    /// </summary>
    public interface IEventSubscription
    {
        /// <summary>
        /// Gets or sets the subscription token.
        /// </summary>
        /// <value>The token that identifies this subscription.</value>
        SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>
        /// Retrieves an <see cref="Action{T}"/> with the strategy for invoking the subscriber.
        /// </summary>
        /// <returns>A delegate that defined how to invoke the target.</returns>
        System.Action<object[]> GetExecutionStrategy();
    }
}
