/*
 * Three tiers declared in the order Exact, Theme, Group, so Exact compares lowest.
 */
namespace PECommon.Helpers.TechCards
{
    public enum TechSetsTier
    {
        Exact,
        Theme,
        Group,
    }
}
