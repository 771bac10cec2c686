/*
 * Makes a dismantling analysis from an installation one: only the work and mechanization
 * resources are kept, and the multiplier dialog scales them by the coefficient the user gives.
 * If accepted, the row's analysis is replaced with the result.
 */
using PECore;
using PEGenerators.Multiplier.View;
using PEModel;
using System.Linq;

namespace PEGenerators
{
    public class Disassemble : Generator
    {
        public override void Generate(object value)
        {
            RowModel row = (RowModel)value;
            RowModel dismantleRow = row.CloneThis();
            foreach (ResourceModel resource in dismantleRow.RowAnalisys.Resources
                .Where(r => r.ResourceType != ResourceType.Work && r.ResourceType != ResourceType.Mechanization).ToList())
            {
                dismantleRow.RowAnalisys.Resources.Remove(resource);
            }

            MultiplierWindow multiplierWindow = new MultiplierWindow(dismantleRow);
            multiplierWindow.ShowDialog();
            if (multiplierWindow.acceptResponse)
            {
                row.RowAnalisys = multiplierWindow.returnRow.RowAnalisys;
            }
        }
    }
}
