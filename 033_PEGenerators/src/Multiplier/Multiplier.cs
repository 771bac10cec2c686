/*
 * Runs the multiplier dialog on a row and, if accepted, replaces only the row's analysis with the
 * scaled one.
 */
using PEGenerators.Multiplier.View;
using PEModel;

namespace PEGenerators.Multiplier
{
    public class Multiplier : Generator
    {
        public override void Generate(object value)
        {
            RowModel row = (RowModel)value;
            MultiplierWindow multiplierWindow = new MultiplierWindow(row);
            multiplierWindow.ShowDialog();
            if (multiplierWindow.acceptResponse)
            {
                row.RowAnalisys = multiplierWindow.returnRow.RowAnalisys;
            }
        }
    }
}
