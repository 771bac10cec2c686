/*
 * Builds one summary sheet across all certificates of a contract. ActingOverviewCalculator.Build
 * supplies the certificate list and a tree of lines. Build then writes a two-row grouped header
 * and a column-number row, and the recursive AddLine adds one worksheet row per line, depth-first.
 * Number formats are then set over the data block, followed by the standard footer. The width
 * grows with the certificate count, and totalColumns carries it into every styling call.
 */
namespace PEExport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PEModel;
    using QualeTo;

    /// <summary>
    /// Обобщение по актовете: цялата сметка с количествата и стойностите —
    /// по договор и по всеки акт.
    /// </summary>
    public class ActingOverviewExcelExportModel : ExportModelBase
    {
        /// <summary>
        /// Code, name, unit, unit price, and the contract quantity/value pair that open every row.
        /// </summary>
        private const int FixedColumns = 6;
        /// <summary>
        /// Quantities show up to three decimals, money exactly two.
        /// </summary>
        private const string QuantityFormat = "#,##0.###";
        private const string ValueFormat = "#,##0.00";

        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;

        public override string Title
        {
            get { return "Обобщение по актове"; }
        }

        public override string Description
        {
            get { return "Цялата сметка с количество и стойност по всеки акт, натрупването и остатъка по договор."; }
        }

        public ActingOverviewExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add("Обобщение");
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
        }

        private int rowIndex = 1;
        /// <summary>
        /// Width of the sheet; Build sets it before any row styling reads it.
        /// </summary>
        private int totalColumns;

        public void Build(EstimatingModel estimatingModel, ActingModel actingModel)
        {
            ActingOverview overview = ActingOverviewCalculator.Build(estimatingModel, actingModel);
            List<ActModel> acts = overview.Acts;

            // Six fixed columns, two per certificate, and four for the executed and remaining
            // pairs; two certificates give 6 + 4 + 4 = 14.
            totalColumns = FixedColumns + (2 * acts.Count) + 4;

            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title,
                0.78M, 0.39M, 1.10M, 0.50M, 0.39M, 0.39M, XlsxOrientation.Landscape, XlsxPaperSize.A4);

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            excelWorksheet.Cells[rowIndex, 4].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 4].Style.Font.Size = 18f;
            excelWorksheet.Cells[rowIndex, 4].Style.HorizontalAlignment = XlsxHorizontalAlignment.CenterContinuous;
            excelWorksheet.Cells[rowIndex, 4].Value = Title.ToUpper();
            ExcelStyleHelper.NewRow(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // Widths follow the same layout: the fixed six, a 9/12 pair per certificate, then the
            // executed and remaining pairs.
            var widths = new List<double>() { 12, 45, 6, 9, 10, 12 };
            for (int i = 0; i < acts.Count; i++)
            {
                widths.Add(9);
                widths.Add(12);
            }
            widths.AddRange(new double[] { 10, 12, 10, 12 });
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, widths.ToArray());

            // първи ред от заглавната двойка — групови надписи
            int topHeaderRow = rowIndex;

            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, totalColumns, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, totalColumns, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, totalColumns, XlsxHorizontalAlignment.Center, 1);

            // Each group caption takes the first cell of its pair, and null fills the second,
            // which the merge below joins.
            var headerRow1 = new List<object>() { "Основание", "Описание", "м-ка", "Ед. цена", "По договор", null };
            foreach (ActModel act in acts)
            {
                headerRow1.Add(string.Format("Акт {0} / {1:dd.MM.yyyy}", act.Number, act.Date));
                headerRow1.Add(null);
            }
            headerRow1.AddRange(new object[] { "Актувано", null, "Остатък", null });
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, headerRow1.ToArray());

            // втори ред — количество / стойност под всяка група
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, totalColumns, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, totalColumns, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, totalColumns, XlsxHorizontalAlignment.Center, 1);

            // Four blanks sit under the single columns, then к-во/стойност pairs for the contract,
            // each certificate, executed and remaining, hence acts.Count + 3 pairs; 4 + 2 × (n +
            // 3) equals totalColumns.
            var headerRow2 = new List<object>() { null, null, null, null };
            for (int i = 0; i < acts.Count + 3; i++)
            {
                headerRow2.Add("к-во");
                headerRow2.Add("стойност");
            }
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, headerRow2.ToArray());

            // първите четири колони са единични, след тях следват двойки "к-во / стойност"
            for (int col = 1; col <= 4; col++)
            {
                // The first four captions span both header rows. From column 5 on, the top row is
                // merged in pairs; with 14 columns that gives 5–6, 7–8 and so on up to 13–14.
                // totalColumns is always even, so the last pair ends on it.
                excelWorksheet.Cells[topHeaderRow, col, topHeaderRow + 1, col].Merge = true;
            }
            for (int col = 5; col < totalColumns; col += 2)
            {
                excelWorksheet.Cells[topHeaderRow, col, topHeaderRow, col + 1].Merge = true;
            }

            // Column numbers 1 to totalColumns, written as text on a centred row.
            var indexes = new List<object>();
            for (int col = 1; col <= totalColumns; col++)
            {
                indexes.Add(col.ToString());
            }
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, totalColumns, XlsxHorizontalAlignment.Center, 1);
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, indexes.ToArray());

            // Start of the data block, kept to bound the number formats set after the loop.
            int firstDataRow = rowIndex;

            foreach (ActingOverviewLine line in overview.Lines)
            {
                // A blank row goes only before the first top-level total line; nested lines
                // written by the recursion are not checked.
                if (line.IsTotal == true &&
                    ReferenceEquals(line, overview.Lines.First(l => l.IsTotal == true)) == true)
                {
                    ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                }

                AddLine(line, acts.Count);
            }

            // With no lines this falls below firstDataRow, and no formats are set.
            int lastDataRow = rowIndex - 1;

            if (lastDataRow >= firstDataRow)
            {
                // единична цена и суми — валута, количествата — до 3 знака
                excelWorksheet.Cells[firstDataRow, 4, lastDataRow, 4].Style.Numberformat.Format = ValueFormat;
                // From column 5, odd columns hold quantities and even ones values: for col 5, (5 −
                // 5) % 2 = 0 gives the quantity format, and col 6 gets the value format. A "разл."
                // text in column 4 stays as written.
                for (int col = 5; col <= totalColumns; col++)
                {
                    excelWorksheet.Cells[firstDataRow, col, lastDataRow, col].Style.Numberformat.Format
                        = ((col - 5) % 2 == 0 ? QuantityFormat : ValueFormat);
                }
            }

            ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
        }

        /// <summary>
        /// Writes the line, then its Items recursively, so children follow their parent directly.
        /// Branch and total lines are bold on the group fill. ActQuantities and ActValues are read
        /// by certificate position, so each needs at least actCount entries.
        /// </summary>
        private void AddLine(ActingOverviewLine line, int actCount)
        {
            if (line.IsBranch == true || line.IsTotal == true)
            {
                ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, totalColumns, 1);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, totalColumns, 1, 22);
            }

            // Lines flagged HasMixedPrices show "разл." in place of a unit price.
            var values = new List<object>()
            {
                line.Code,
                line.RowName,
                line.RowDimension,
                (line.HasMixedPrices == true) ? (object)"разл." : line.UnitPrice,
                line.ContractQuantity,
                line.ContractValue
            };

            for (int i = 0; i < actCount; i++)
            {
                values.Add(line.ActQuantities[i]);
                values.Add(line.ActValues[i]);
            }

            // Executed quantity stays empty on branch and total lines, while their executed value,
            // remaining quantity and remaining value are still written.
            values.Add((line.IsBranch == false && line.IsTotal == false) ? line.TotalExecuted : null);
            values.Add(line.TotalExecutedValue);
            values.Add(line.Remaining);
            values.Add(line.RemainingValue);

            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, values.ToArray());

            foreach (ActingOverviewLine item in line.Items)
            {
                AddLine(item, actCount);
            }
        }

        public override void Save(string path)
        {
            excelPackage.SaveAs(new System.IO.FileInfo(path));
        }

        public override void Dispose()
        {
            excelPackage.Dispose();
        }

        public XlsxWorksheet GetWorksheet()
        {
            return excelWorksheet;
        }
    }
}
