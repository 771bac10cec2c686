/*
 * Gives a row without an analysis one made of a single work resource priced at the given hour
 * price.
 */
using PEModel;

namespace PEGenerators
{
    public class WorkOnly : Generator
    {
        public override void AdvancedGenrate(object value, double parameter)
        {
            RowModel row = (RowModel)value;
            row.RowAnalisys.Resources.Add(ResourceFactory.CreateWorkResource(parameter));
        }
    }
}
