/*
 * Lists the kinds of line an acting overview can contain.
 */
using PECore;

namespace PEModel
{
    public enum ActingOverviewLineType
    {
        Position, //Длъжност
        Branch,   //Клон
        Custom,   //По избор
        Missing,
        Total
    }
}
