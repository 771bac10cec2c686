/*
 * Turns estimate rows into tab-separated text that pastes into a spreadsheet as cells. A row
 * becomes either one summary line or a multi-line unit price analysis. The analysis lists the
 * row's resources by kind (labour, material, mechanization, other), with each kind's subtotal
 * followed by its resource lines. It then adds the additional costs with their percentage rates,
 * the direct, additional and total prices, the profit, and the final unit price. Amounts are
 * placed in the seventh column, so they line up with the "Общо" column of the seven-column header.
 */
using PEAccessService;
using PECore;
using PEModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PEExport
{
    public static class ExcelClipboardFormatHelper
    {
        /// <summary>
        /// Tab is the cell separator a spreadsheet uses when pasting text.
        /// </summary>
        private static string separator = "\t";

        /// <summary>
        /// Returns a single line with six cells: code, name, dimension, quantity, unit price and
        /// total. The numbers are formatted by ToString with the current culture.
        /// </summary>
        public static string ConvertToExcelClipboardFormat(this RowBase rowBaseModel)
        {
            string[] stringArray = {
                rowBaseModel.Code,
                rowBaseModel.RowName,
                rowBaseModel.RowDimension,
                rowBaseModel.Quantity.ToString(),
                rowBaseModel.UnitPriceWithProfitRate.ToString(),
                rowBaseModel.TotalPriceWithProfit.ToString()
            };

            return string.Join(separator, stringArray);
        }

        public static string BulkConvertAnalysisToExcelClipboardFormat(this List<RowBase> rowModels, CustomResourcesModel customResources)
        {
            if (rowModels == null)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();

            // When UserHelper.IsPE4Active is false, only the first ten rows are visited. Each
            // visited row uses one of the ten slots, even a row whose analysis text is empty.
            int numberOfRows = 10;

            // Seven header cells, followed by a row of column indexes [1] to [7] and two blank
            // lines.
            stringBuilder.AppendLine("Осн.\tОписание\tм-ка\tРН\tК\tЦена\tОбщо");
            stringBuilder.AppendLine("[1]\t[2]\t[3]\t[4]\t[5]\t[6]\t[7]");
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("");
            foreach (var rowModel in rowModels)
            {
                string clipboardFormat = ConvertAnalysisToExcelClipboardFormat(rowModel, customResources);
                if (UserHelper.IsPE4Active == false)
                {
                    if (numberOfRows > 0)
                    {
                        numberOfRows--;

                        if (string.IsNullOrEmpty(clipboardFormat) == false)
                        {
                            stringBuilder.AppendLine(clipboardFormat);
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(clipboardFormat) == false)
                    {
                        stringBuilder.AppendLine(clipboardFormat);
                    }
                }
            }
            return stringBuilder.ToString();
        }

        public static string ConvertAnalysisToExcelClipboardFormat(this RowBase rowModel, CustomResourcesModel customResources)
        {
            // Only a RowModel whose analysis has at least one resource produces text; anything
            // else returns an empty string, which the bulk method skips.
            if (rowModel == null || !(rowModel is RowModel) || rowModel.RowAnalisys == null || rowModel.RowAnalisys.Resources == null || rowModel.RowAnalisys.Resources.Count <= 0)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine($"{rowModel.RowName}");
            // Six tabs after the code put "за" and the dimension in the seventh column.
            stringBuilder.AppendLine($"Основание: {rowModel.Code}\t\t\t\t\t\tза {rowModel.RowDimension}");
            stringBuilder.AppendLine($"");

            SetAnalysPart(ResourceType.Work, stringBuilder, rowModel);
            SetAnalysPart(ResourceType.Material, stringBuilder, rowModel);
            SetAnalysPart(ResourceType.Mechanization, stringBuilder, rowModel);
            SetAnalysPart(ResourceType.Other, stringBuilder, rowModel);

            // A leading tab leaves column 1 empty, the label goes in column 2, and five tabs move
            // the amount to column 7.
            stringBuilder.AppendLine($"\tДопълнителни разходи\t\t\t\t\t{rowModel.UnitAdditionalPrice}\t");

            if (rowModel.UnitDirectWorkPrice != 0)
            {
                // The rate is shown as a percentage in column 4; for example, a WorkRate of 0.15
                // prints as 15. A rate line appears only when the matching direct price is
                // non-zero.
                stringBuilder.AppendLine($"\t върху Труд\t%\t{rowModel.AdditionalValues.WorkRate * 100}\t\t\t{rowModel.UnitAdditionalWorkPrice}\t");
            }

            if (rowModel.UnitDirectMaterialPrice != 0)
            {
                stringBuilder.AppendLine($"\t върху Материали\t%\t{rowModel.AdditionalValues.MaterialRate * 100}\t\t\t{rowModel.UnitAdditionalMaterialPrice}\t");
            }

            if (rowModel.UnitDirectMechanizationPrice != 0)
            {
                stringBuilder.AppendLine($"\t върху Механизация\t%\t{rowModel.AdditionalValues.MechanizationRate * 100}\t\t\t{rowModel.UnitAdditionalMechanizationPrice}\t");
            }

            if (rowModel.UnitDirectOtherPrice != 0)
            {
                stringBuilder.AppendLine($"\t върху Други\t%\t{rowModel.AdditionalValues.OtherRate * 100}\t\t\t{rowModel.UnitAdditionalOtherPrice}\t");
            }

            stringBuilder.AppendLine($"");

            stringBuilder.AppendLine($"\tОбщо");
            stringBuilder.AppendLine($"\tпреки\t%\t\t\t\t{rowModel.UnitDirectPrice}\t");
            stringBuilder.AppendLine($"\tдопълнителни\t%\t\t\t\t{rowModel.UnitAdditionalPrice}\t");
            stringBuilder.AppendLine($"\tобщо\t%\t\t\t\t{rowModel.UnitPrice}\t");
            // The profit's percentage cell shows the text ProfitHelper.GetDefinition builds from
            // the row's profit and the custom resources.
            stringBuilder.AppendLine($"\tпечалба\t%\t{ProfitHelper.GetDefinition(rowModel.AdditionalValues.Profit, customResources)}\t\t\t{rowModel.UnitProfit}\t");

            stringBuilder.AppendLine($"");
            stringBuilder.AppendLine($"\tОбщо\t\t\t\t\t{rowModel.UnitPriceWithProfitRate}\t");

            return stringBuilder.ToString();
        }

        private static void SetAnalysPart(ResourceType resourceType, StringBuilder stringBuilder, RowBase rowModel)
        {
            // Selects the analysis resources of this one kind.
            var resources = rowModel.RowAnalisys.Resources.Where(r => r.ResourceType == resourceType);

            // A kind whose resource prices sum to zero is left out entirely, with no subtotal,
            // resource lines or blank line, even if it has resources.
            if (resources.Sum(r => r.Price) == 0)
            {
                return;
            }

            switch (resourceType)
            {
                case ResourceType.Work:
                    // Labour's subtotal line also carries the execution time in column 4; the
                    // other kinds leave that cell empty.
                    stringBuilder.AppendLine($"\t{ResourceTypeToDescriptionHelper.ToDescription(resourceType)}\t\t{rowModel.RowAnalisys.ExecutionTime}\t\t\t{rowModel.RowAnalisys.DirectPriceForWork}\t");
                    break;
                case ResourceType.Material:
                    stringBuilder.AppendLine($"\t{ResourceTypeToDescriptionHelper.ToDescription(resourceType)}\t\t\t\t\t{rowModel.RowAnalisys.DirectPriceForMaterial}\t");
                    break;
                case ResourceType.Mechanization:
                    stringBuilder.AppendLine($"\t{ResourceTypeToDescriptionHelper.ToDescription(resourceType)}\t\t\t\t\t{rowModel.RowAnalisys.DirectPriceForMechanization}\t");
                    break;
                case ResourceType.Other:
                    stringBuilder.AppendLine($"\t{ResourceTypeToDescriptionHelper.ToDescription(resourceType)}\t\t\t\t\t{rowModel.RowAnalisys.DirectPriceForOther}\t");
                    break;
            }
            if (resources.Count() > 0)
            {
                foreach (var resource in resources)
                {
                    // Resource lines fill the seven header columns in order: code, name,
                    // dimension, quantity (РН), K, unit price and price.
                    stringBuilder.AppendLine($"{resource.Code}\t{resource.ResourceName}\t{resource.ResourceDimension}\t{resource.Quantity}\t{resource.K}\t{resource.UnitPrice}\t{resource.Price}\t");
                }
            }
            stringBuilder.AppendLine("");
        }
    }
}
