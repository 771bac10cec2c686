/*
 * Builds a resource from a split line of the 2005 or 2008 layouts, which have a type column; the
 * code is left empty and K is fixed at 1.
 */
using System.Collections.Generic;
using PECore;
using PEModel;

namespace PEImports
{
    internal class ResourceParser : ParserBase<ResourceModel>
    {
        public override ResourceModel ParseElement(Dictionary<string, int> columnDefinition, params string[] values)
        {
            var result = new ResourceModel();
            // A blank measure cell becomes the default dimension "мсм".
            var dimension = string.IsNullOrEmpty(values[columnDefinition[Config.MqrkaColumn]]) ? "мсм" : values[columnDefinition[Config.MqrkaColumn]];

            result.ResourceType = GetResourceTypeByDescription(values[columnDefinition[Config.VidColumn]]);
            result.Code = string.Empty;
            result.ResourceName = values[columnDefinition[Config.ImeColumn]];
            result.ResourceDimension = dimension;
            result.Quantity = ParsingHelper.SafeDoubleParse(values[columnDefinition[Config.KvoColumn]], "ParseElement");
            result.UnitPrice = ParsingHelper.SafeDoubleParse(values[columnDefinition[Config.CenaColumn]], "ParseElement");
            result.K = 1;

            return result;
        }

        /// <summary>
        /// Tests the type cell for "рт", "рм" and "ре" in that order, by substring. A cell with
        /// none of them throws NotImplementedException; BuildingImport calls this only after
        /// NormalizeRowType has found one of the same substrings.
        /// </summary>
        private ResourceType GetResourceTypeByDescription(string value)
        {
            if (value.Contains("рт"))
            {
                return ResourceType.Work;
            }
            if (value.Contains("рм"))
            {
                return ResourceType.Material;
            }
            if (value.Contains("ре"))
            {
                return ResourceType.Mechanization;
            }
            throw new System.NotImplementedException("Използван е не разпознат тип за ресурс.");
        }
    }
}
