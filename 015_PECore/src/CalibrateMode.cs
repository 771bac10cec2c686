/*
 * Picks Quantity, K or UnitPrice; an unset value defaults to Quantity.
 */
namespace PECore
{
    public enum CalibrateMode
    {
        Quantity,
        K,
        UnitPrice
    }
}
