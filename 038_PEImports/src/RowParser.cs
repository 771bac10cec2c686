/*
 * Builds a row from a split line. Its code comes from the Pora4kiColumn cell, which is "поръчка"
 * in the 2005 layout and "шифър" or "Шифър" in the 2008 ones; BuildingImport adds resources later.
 */
using System.Collections.Generic;
using PECore;
using PEModel;

namespace PEImports
{
    internal class RowParser : ParserBase<RowModel>
    {
        public override RowModel ParseElement(Dictionary<string, int> columnDefinition, params string[] values)
        {
            var result = new RowModel();            
            result.Code = values[columnDefinition[Config.Pora4kiColumn]];
            result.RowName = values[columnDefinition[Config.ImeColumn]];
            result.RowDimension = values[columnDefinition[Config.MqrkaColumn]];
            result.Quantity = ParsingHelper.SafeDoubleParse(values[columnDefinition[Config.KvoColumn]], "ParseElement");

            return result;
        }
    }
}
