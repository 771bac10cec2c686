/*
 * Builds one resource from a tab-split line of a 2010 export. It reads cells through the
 * header-to-index map and the column names Config holds for the detected version. The resource
 * type comes from the measure cell rather than from a type column, because the 2010 layout sets
 * VidColumn empty. Code is left empty and K is fixed at 1.
 */
using System.Collections.Generic;
using PECore;
using PECore.Helpers;
using PEModel;

namespace PEImports
{
    //Шифър	 Ном.	Вид	Име	Мярка	К-во	Цена	Стойност
    internal class Resource2010Parser : ParserBase<ResourceModel>
    {
        public override ResourceModel ParseElement(Dictionary<string, int> columnDefinition, params string[] values)
        {
            var result = new ResourceModel();            
            // A blank measure cell becomes the default dimension "мсм". GetResourceTypeByValues
            // still inspects the raw empty cell, so such a line is typed re.
            var dimension = string.IsNullOrEmpty(values[columnDefinition[Config.MqrkaColumn]]) ? "мсм" : values[columnDefinition[Config.MqrkaColumn]];


            result.ResourceType = GetResourceTypeByValues(values, columnDefinition);
            result.Code = string.Empty;
            result.ResourceName = values[columnDefinition[Config.ImeColumn]];
            result.ResourceDimension = dimension;            
            result.Quantity = ParsingHelper.SafeDoubleParse(values[columnDefinition[Config.KvoColumn]], "ParseElement");
            result.UnitPrice = ParsingHelper.SafeDoubleParse(values[columnDefinition[Config.CenaColumn]], "ParseElement");
            result.K = 1;

            return result;
        }

        private ResourceType GetResourceTypeByValues(string[] values, Dictionary<string, int> columnDefinition)
        {            
            string[] worksDimension = new[] { "ч.ч." };
            var stoinost = values[columnDefinition[Config.Pora4kiColumn]];
            var estyoinost = values[columnDefinition[Config.StoinostColumn]];                        
            var mqrka = values[columnDefinition[Config.MqrkaColumn]];

            // A measure matching the "ч.ч." entry per StringHelper.Contains gives rt, any other
            // non-empty measure gives rm, and an empty one gives re.
            if (StringHelper.Contains(mqrka, worksDimension))
            {
                return ResourceType.Work;
            }            
            if (!string.IsNullOrEmpty(mqrka) && !StringHelper.Contains(mqrka, worksDimension))
            {
                return ResourceType.Material;
            }
            if (string.IsNullOrEmpty(mqrka))
            {
                return ResourceType.Mechanization;
            }
            throw new System.NotImplementedException("Използван е не разпознат тип за ресурс.");
        }       

    }
}
