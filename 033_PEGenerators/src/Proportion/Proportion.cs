/*
 * Runs the proportion dialog on a row without an analysis and, if accepted, gives the row the
 * generated analysis. The value passed in is the estimate's hour price, used for the work resource.
 */
using PEGenerators.Proportion.View;
using PEModel;

namespace PEGenerators.Proportion
{
    public class Proportion : Generator
    {
        public override void AdvancedGenrate(object value, double parameter)
        {
            RowModel row = (RowModel)value;
            ProportionWindow proportionWindow = new ProportionWindow(row, parameter);
            proportionWindow.ShowDialog();
            if (proportionWindow.acceptResponse)
            {
                row.RowAnalisys = proportionWindow.returnRow.RowAnalisys;
            }
        }
    }
}
