/*
 * Builds an expanded clone from a split line, taking name, dimension and quantity from the cells
 * that Config's current column names point to; a column missing from the map throws.
 */
using System.Collections.Generic;
using PECore;
using PEModel;

namespace PEImports
{
    internal class CloneParser : ParserBase<CloneModel>
    {
        public override CloneModel ParseElement(Dictionary<string, int> columnDefinition, params string[] values)
        {
            var result = new CloneModel();            
            result.IsExpanded = true;
            result.RowName = values[columnDefinition[Config.ImeColumn]];
            result.RowDimension = values[columnDefinition[Config.MqrkaColumn]];
            result.Quantity = ParsingHelper.SafeDoubleParse(values[columnDefinition[Config.KvoColumn]], "ParseElement");

            return result;
        }
    }
}
