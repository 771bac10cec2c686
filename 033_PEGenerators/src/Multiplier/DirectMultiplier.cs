/*
 * Scales the quantities of a row's analysis by the given multiplier without a dialog; the ribbon
 * offers it with fixed factors such as 0.001 or 1000.
 */
using PECommon.Helpers;
using PEModel;

namespace PEGenerators.Multiplier
{
    public class DirectMultiplier : Generator
    {
        public override void AdvancedGenrate(object value, double parameter)
        {
            RowModel row = (RowModel)value;
            row.RowAnalisys = row.MultipliGenerator(parameter).RowAnalisys;
        }
    }
}
