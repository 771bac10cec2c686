/*
 * Builds a one-sheet workbook of unit price analyses, one block per estimate item, each written
 * top to bottom from a single shared row counter, rowIndex. The caller sets up the page with the
 * estimating model, then adds the header, then each row, then the footer, and finally saves and
 * disposes. AddRow fixes the order of an item's sections (title, notes, resource groups,
 * surcharges, summary, final price), and each helper advances the shared counter. SetPageSetup
 * must run before AddRow or AddFooter, because both read the estimating model it stores.
 */
#region References
using PECore;
using PEModel;
using QualeTo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
#endregion

namespace PEExport
{
    /// <summary>
    /// Writes into one worksheet owned by this instance, so each export needs a new object.
    /// </summary>
    public class AnalysisUnsortedTableExcelExportModel : ExcelExportModelBase
    {
        #region Properties

        /// <summary>
        /// One-based sheet column numbers, in the same order as the seven header captions and
        /// column widths; AddHeader passes this type to AddColumnIndexes.
        /// </summary>
        private enum excelColumns
        {
            Code = 1,
            Name = 2,
            Dimension = 3,
            Quantity = 4,
            K = 5,
            UnitPrice = 6,
            Price = 7
        }

        #region Excel

        /// <summary>
        /// Owned package; Save writes it to disk and Dispose releases it.
        /// </summary>
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;

        #endregion

        #region Estimating

        /// <summary>
        /// Null until SetPageSetup runs; AddRow reads custom type names from it and AddFooter reads
        /// InfoModel from it.
        /// </summary>
        private EstimatingModel estimatingModel;

        #endregion

        #region Base

        /// <summary>
        /// Also used as the worksheet name, the page setup title and, in upper case, the header
        /// caption.
        /// </summary>
        public override string Title
        {
            get { return "Анализни цени (мат., мех., други и труд)"; }
        }

        public override string Description
        {
            get { return "Експорт на анализни цени, който показва използваните ресурси, сумите по типовете им" +
                        " и начисленията за допълнителни разходи и печалба подредени в реда материали, механизация, други и труд."; }
        }

        #endregion

        #region Ids

        /// <summary>
        /// Next sheet row to write, starting at 1; every writer advances it, so blocks follow one
        /// another without overlap.
        /// </summary>
        private int rowIndex =1;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the package with its single worksheet at construction, so the sheet exists
        /// before any page setup or row is added.
        /// </summary>
        public AnalysisUnsortedTableExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            // The only sheet in the package is read back at index 1 and renamed to Title.
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        #endregion

        #region ExcelMethods
        
        /// <summary>
        /// Stores the model for later calls, then passes the margins, landscape orientation and A4
        /// size to the helper unchanged.
        /// </summary>
        internal override void SetPageSetup(EstimatingModel model)
        {
            estimatingModel = model;
            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title,
                0.39m, 0.39m, 0.75m, 0.78m, 0.78m, 0.39m, XlsxOrientation.Landscape, XlsxPaperSize.A4);
        }

        /// <summary>
        /// Writes one item's analysis block; skips items that are not RowModel and items with no
        /// analysis or no resources, so no partial block is ever written.
        /// </summary>
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            #region Validation

            if (row == null) return;
            if (!(row is RowModel)) return;
            if (row.RowAnalisys == null) return;
            if (row.RowAnalisys.Resources == null) return;
            if (row.RowAnalisys.Resources.Count == 0) return;

            #endregion

            #region Title

            // Each helper gets rowIndex by reference and leaves it on the row after its own
            // output, so the next section starts there.
            PrintTitle(row, excelWorksheet, ref rowIndex);

            #endregion

            #region Notes

            if (row.ExportNotes) ExportNotes(row, excelWorksheet, ref rowIndex);

            #endregion

            #region Materials

            // Resource groups are written in a fixed order: material, mechanization, other, custom
            // 01 to 05, then labour; a group with no resources writes nothing.
            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Material) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Material);

            #endregion

            #region Mechanization

            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Mechanization) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Mechanization);

            #endregion

            #region Others

            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Other) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Other);

            #endregion

            #region Custom01

            // Custom groups pass the user-defined type name as the heading; this needs
            // estimatingModel to be set, otherwise this line throws.
            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType01) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType01, estimatingModel.CustomResourcesModel.CustomType01);

            #endregion

            #region Custom02

            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType02) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType02, estimatingModel.CustomResourcesModel.CustomType02);

            #endregion

            #region Custom03

            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType03) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType03, estimatingModel.CustomResourcesModel.CustomType03);

            #endregion

            #region Custom04

            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType04) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType04, estimatingModel.CustomResourcesModel.CustomType04);

            #endregion

            #region Custom05

            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType05) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType05, estimatingModel.CustomResourcesModel.CustomType05);

            #endregion

            #region Labour

            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Work) > 0) PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Work);

            #endregion

            #region Additional Price

            // Surcharges, summary and final price are always written, even when only some resource
            // types are present.
            PrintAdditionalPrices(row, excelWorksheet, ref rowIndex);

            #endregion

            #region Summary

            PrintSummary(row, excelWorksheet, ref rowIndex, customResources);

            #endregion

            #region Total

            PrintSum(row, excelWorksheet, ref rowIndex);

            #endregion
        }

        /// <summary>
        /// Writes the sheet heading and the column caption row, and sets column widths; it must run
        /// before the first AddRow so the items start below it.
        /// </summary>
        internal override void AddHeader()
        {
            #region Header

            // AddEmptyLine advances rowIndex, so the heading lands one row below the starting row.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Value = Title.ToUpper();

            #endregion

            #region Body

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            // Alignment is set on whole columns for dimension and K, and then on individual cells
            // of the caption row.
            excelWorksheet.Column((int)excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.General;
            excelWorksheet.Column((int)excelColumns.K).Style.HorizontalAlignment = XlsxHorizontalAlignment.General;
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, (int)excelColumns.Price, (int)excelColumns.Code);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)excelColumns.Price, (int)excelColumns.Code, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)excelColumns.Price, XlsxHorizontalAlignment.General, (int)excelColumns.Code);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)excelColumns.Name, XlsxHorizontalAlignment.Left, (int)excelColumns.Code);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Quantity].Style.HorizontalAlignment = XlsxHorizontalAlignment.General;
            // Seven captions, one per value of excelColumns, in the same order.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, new object[] { "Осн.", "Описание", "м-ка", "РН", "К", "Цена", "Общо" });
            // Adds a row of column numbers below the captions, built from the enum values.
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));

            #endregion

            #region Page

            // Seven widths, matched in order to the columns Code through Price.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, new double[] { 12, 42.57, 5, 9.14, 4.29, 7.71, 9.00 });

            #endregion

            #region End

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            #endregion
        }

        internal override void AddFooter()
        {
            // Depends on SetPageSetup having stored estimatingModel.
            ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
        }

        public override void Save(string path)
        {
            excelPackage.SaveAs(new FileInfo(path));
        }

        /// <summary>
        /// Releases the package; Save and GetWorksheet should not be used afterwards.
        /// </summary>
        public override void Dispose()
        {
            excelPackage.Dispose();
        }

        #endregion

        #region Privare Methods

        /// <summary>
        /// Writes a gray bold band with the item name, then a line with the position path code and,
        /// when present, the item code, with the unit in column 7.
        /// </summary>
        private void PrintTitle(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
        {
            excelWorksheet.Cells[currentIndex, 1].Value = row.RowName;
            // The range covers columns 1 to 7 (Code to Price), so the band spans the whole table.
            using (XlsxRange cell = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Bold = true;
                cell.Style.Font.Size = 8;
                cell.Style.Fill.PatternType = XlsxFillStyle.Solid;
                cell.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
            }
            currentIndex++;
            string code;
            // An empty or null Code drops the code part, leaving only the path code.
            if (string.IsNullOrEmpty(row.Code)) code = string.Format("Позиция: {0}", row.PathCode);
            else code = string.Format("Позиция: {0}, Основание: {1}", row.PathCode, row.Code);
            excelWorksheet.Cells[currentIndex, 1].Value = code;
            excelWorksheet.Cells[currentIndex, 7].Value = string.Format("за {0}", row.RowDimension);
            excelWorksheet.Cells[currentIndex, 1].Style.Font.Bold = true;
            excelWorksheet.Cells[currentIndex, 7].Style.Font.Bold = true;
            excelWorksheet.Cells[currentIndex, 7].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            // currentIndex is a reference to rowIndex here, so advancing rowIndex also moves
            // currentIndex and leaves a blank row between the title and the next section.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Writes a bold caption, then the notes in one merged and wrapped cell across all seven
        /// columns.
        /// </summary>
        private void ExportNotes(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
        {
            excelWorksheet.Cells[currentIndex, 1].Value = "Бележки";
            using (XlsxRange cell = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Bold = true;
                cell.Style.Font.Size = 8;
            }
            currentIndex++;
            excelWorksheet.Cells[currentIndex, 1].Value = row.Notes;
            using (XlsxRange cell = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Size = 8;
                cell.Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
                cell.Style.VerticalAlignment = XlsxVerticalAlignment.Top;
                cell.Style.WrapText = true;
                cell.Merge = true;
            }
            // Two increments: one moves past the notes row and one leaves a blank row.
            currentIndex++;
            currentIndex++;
        }

        /// <summary>
        /// Writes one resource group: a bold heading row with the group total in column 7, then one
        /// small-font row per resource of that type.
        /// </summary>
        private void PrintPart(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex, ResourceType part, string partTitle = "Труд")
        {
            // The lazy query is enumerated again by Any and foreach; both read the same unchanged
            // list.
            IEnumerable<ResourceModel> resources = row.RowAnalisys.Resources.Where(r => r.ResourceType == part);
            if (!resources.Any()) return;
            double value = 0;
            // Built-in types replace partTitle with a fixed label and take their total from the
            // analysis; custom types keep the name passed by AddRow and total their own resources.
            switch (part)
            {
                case ResourceType.Work:
                    partTitle = "Труд";
                    value = row.RowAnalisys.DirectPriceForWork;
                    break;
                case ResourceType.Material:
                    partTitle = "Материали";
                    value = row.RowAnalisys.DirectPriceForMaterial;
                    break;
                case ResourceType.Mechanization:
                    partTitle = "Механизация";
                    value = row.RowAnalisys.DirectPriceForMechanization;
                    break;
                case ResourceType.Other:
                    partTitle = "Други";
                    value = row.RowAnalisys.DirectPriceForOther;
                    break;
                default:
                    value = AnalysisCalculator.CalculateSubDirectPrice(resources.Select(r => r.Price).ToArray());
                    break;
            }
            Worksheet.Cells[currentIndex, 2].Value = partTitle;
            Worksheet.Cells[currentIndex, 7].Value = value;
            using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Bold = true;
            }
            // For labour only, the heading row also shows the execution time in the quantity
            // column.
            if (part == ResourceType.Work)
            {
                Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.ExecutionTime;
                Worksheet.Cells[currentIndex, 4].Style.Numberformat.Format = "# ##0.0000";
            }
            // currentIndex is advanced before each write, so the first resource lands on the row
            // below the heading.
            foreach (ResourceModel item in resources)
            {
                currentIndex++;
                Worksheet.Cells[currentIndex, 1].Value = item.Code;
                Worksheet.Cells[currentIndex, 2].Value = item.ResourceName;
                Worksheet.Cells[currentIndex, 3].Value = item.ResourceDimension;
                Worksheet.Cells[currentIndex, 4].Value = item.Quantity;
                Worksheet.Cells[currentIndex, 5].Value = item.K;
                Worksheet.Cells[currentIndex, 6].Value = item.UnitPrice;
                Worksheet.Cells[currentIndex, 7].Value = item.Price;
                // Quantity gets four decimals with a space group separator; K gets whole numbers
                // only.
                Worksheet.Cells[currentIndex, 4].Style.Numberformat.Format = "# ##0.0000";
                Worksheet.Cells[currentIndex, 5].Style.Numberformat.Format = "# ##0";
                using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
                {
                    cell.Style.Font.Size = 8;
                }
            }
            // Writes through the field rather than the Worksheet parameter; AddRow passes the same
            // sheet, so the two blank rows follow the group.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Writes the total surcharge, then one line per labour, material, mechanization and other
        /// group actually present; custom groups get no line here.
        /// </summary>
        private void PrintAdditionalPrices(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex)
        {
            Worksheet.Cells[currentIndex, 2].Value = "Допълнителни разходи";
            // The heading row carries the total, and each following line carries that type's
            // share.
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalPrice;
            using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Bold = true;
            }
            // Same presence test as in AddRow, so a surcharge line appears only for a group
            // printed above.
            if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Work).Count() > 0)
            {
                currentIndex++;
                Worksheet.Cells[currentIndex, 2].Value = "върху Труд";
                Worksheet.Cells[currentIndex, 3].Value = "%";
                // Rates are stored as fractions and shown as percentages, for example 0.12 becomes
                // 12.
                Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.WorkRate * 100d;
                Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalWorkPrice;
                using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
                {
                    cell.Style.Font.Size = 8;
                }
            }
            if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Material).Count() > 0)
            {
                currentIndex++;
                Worksheet.Cells[currentIndex, 2].Value = "върху Материали";
                Worksheet.Cells[currentIndex, 3].Value = "%";
                Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.MaterialRate * 100d;
                Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalMaterialPrice;
                using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
                {
                    cell.Style.Font.Size = 8;
                }
            }
            if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Mechanization).Count() > 0)
            {
                currentIndex++;
                Worksheet.Cells[currentIndex, 2].Value = "върху Механизация";
                Worksheet.Cells[currentIndex, 3].Value = "%";
                Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.MechanizationRate * 100d;
                Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalMechanizationPrice;
                using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
                {
                    cell.Style.Font.Size = 8;
                }
            }
            if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Other).Count() > 0)
            {
                currentIndex++;
                Worksheet.Cells[currentIndex, 2].Value = "върху Други";
                Worksheet.Cells[currentIndex, 3].Value = "%";
                Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.OtherRate * 100d;
                Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalOtherPrice;
                using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
                {
                    cell.Style.Font.Size = 8;
                }
            }
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Writes the direct, additional and total unit prices, then the profit, each on its own
        /// small-font row under a bold caption.
        /// </summary>
        private void PrintSummary(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex, CustomResourcesModel customResources)
        {
            Worksheet.Cells[currentIndex, 2].Value = "Общо";
            using (XlsxRange sumCell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                sumCell.Style.Font.Bold = true;
            }
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "преки";
            Worksheet.Cells[currentIndex, 7].Value = row.UnitDirectPrice;
            using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Size = 8;
            }

            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "допълнителни";
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalPrice;
            using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Size = 8;
            }

            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "общо";
            Worksheet.Cells[currentIndex, 7].Value = row.UnitPrice;
            using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Size = 8;
            }

            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "печалба";
            Worksheet.Cells[currentIndex, 3].Value = "%";
            // The profit column shows whatever ProfitHelper derives from the profit setting and
            // the custom resources passed to AddRow.
            Worksheet.Cells[currentIndex, 4].Value = ProfitHelper.GetDefinition(row.AdditionalValues.Profit, customResources);
            Worksheet.Cells[currentIndex, 7].Value = row.UnitProfit;
            using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Size = 8;
            }
            // Two blank rows separate the summary from the final price row.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Writes the final unit price with profit in a gray band matching the title band, which
        /// closes the item block.
        /// </summary>
        private void PrintSum(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex)
        {
            Worksheet.Cells[currentIndex, 2].Value = "Общо";
            Worksheet.Cells[currentIndex, 7].Value = row.UnitPriceWithProfitRate;
            using (XlsxRange cell = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                cell.Style.Font.Bold = true;
                cell.Style.Fill.PatternType = XlsxFillStyle.Solid;
                cell.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
            }

            // These blank rows separate this item from the next item's title.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Gives callers direct access to the sheet this model writes into.
        /// </summary>
        public override XlsxWorksheet GetWorksheet()
        {
            return excelWorksheet;
        }
        #endregion
    }
    #region NamespaceEnd
}
#endregion
