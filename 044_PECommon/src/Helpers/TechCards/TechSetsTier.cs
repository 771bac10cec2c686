/*
 * Four tiers declared in the order Exact, Chosen, Theme, Group, so Exact compares lowest.
 */
namespace PECommon.Helpers.TechCards
{
    public enum TechSetsTier
    {
        Exact,
        Chosen,
        Theme,
        Group,
    }
}
