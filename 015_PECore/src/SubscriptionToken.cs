/*
 * Identifies one subscription to an event; two tokens are the same only if they are one object.
 */
namespace PECore
{
    public class SubscriptionToken
    {
    }
}
