/*
 * Writes one progress certificate to a single Excel worksheet. The constructor creates the package
 * and its only sheet. Build then fills it from top to bottom through ExcelStyleHelper: the title,
 * an optional description, the ten-column header with its index row, one line per certificate row,
 * the value summary and the standard footer. rowIndex is the cursor every helper call takes by
 * ref. Save writes only what Build has written, and Dispose releases the package.
 */
namespace PEExport
{
    using System;

    using PEModel;
    using QualeTo;

    /// <summary>
    /// Excel експорт на Акт — количества и стойности по редове за периода.
    /// </summary>
    public class ActExcelExportModel : ExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;

        public override string Title
        {
            get { return "Акт"; }
        }

        public override string Description
        {
            get { return "Акт с изпълнено преди, текущо и оставащо количество по редове и стойност за периода."; }
        }

        public ActExcelExportModel()
        {
            // Takes the sheet at index 1 as the one just added; Build later renames it after the
            // certificate number.
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
        }

        /// <summary>
        /// Next worksheet row to write, shared by Build and the row helpers; each ExcelStyleHelper
        /// call that takes it by ref may move it on.
        /// </summary>
        private int rowIndex = 1;

        /// <summary>
        /// Styling calls target the row at rowIndex before AddLine fills it, so each SetBoldToRow
        /// or SetRowColor must stay ahead of the AddLine it belongs to.
        /// </summary>
        public void Build(EstimatingModel estimatingModel, ActModel act)
        {
            // One string serves as the page-setup title and, upper-cased, as the heading in column
            // 4; number 7 gives "Акт № 7 / " followed by the date as day.month.year.
            string title = string.Format("Акт № {0} / {1:dd.MM.yyyy}", act.Number, act.Date);

            excelWorksheet.Name = string.Format("Акт {0}", act.Number);
            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, title,
                0.78M, 0.39M, 1.10M, 0.50M, 0.39M, 0.39M, XlsxOrientation.Landscape, XlsxPaperSize.A4);

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // заглавие на акта
            excelWorksheet.Cells[rowIndex, 4].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 4].Style.Font.Size = 18f;
            excelWorksheet.Cells[rowIndex, 4].Style.HorizontalAlignment = XlsxHorizontalAlignment.CenterContinuous;
            excelWorksheet.Cells[rowIndex, 4].Value = title.ToUpper();
            ExcelStyleHelper.NewRow(excelWorksheet, ref rowIndex);

            // The description lands in column 2, under Описание; when it is null or empty no row
            // is written.
            if (!string.IsNullOrEmpty(act.Description) == true)
            {
                ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, new object[] { null, act.Description });
            }
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // Ten widths, code through value, matching the header array and excelColumns.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet,
                new double[] { 12, 55, 6, 9, 10, 10, 10, 10, 10, 12 }
            );

            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 10, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 10, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 10, XlsxHorizontalAlignment.Center, 1);

            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, new object[]
                {
                    "Основание", "Описание", "м-ка", "Ед. цена", "По договор", "Изп. преди", "Текущо к-во", "Общо изп.", "Остатък", "Стойност"
                });

            // The column-number row comes from excelColumns, so the enum must keep one member per
            // header column.
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));

            // IterateRows calls AddActRow once per certificate row in its own order, and each call
            // writes one worksheet row.
            act.IterateRows(row => AddActRow(row));

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // The summary follows a blank row. Each outside-contract line appears only when its
            // value is non-zero, and GetValueOrDefault counts null as zero.
            AddResultLine("Стойност на акта:", act.TotalValue);
            if (act.OutsideContractValue.GetValueOrDefault() != 0)
            {
                AddResultLine("в т.ч. извън договора:", act.OutsideContractValue);
            }
            AddResultLine("Изпълнено до момента (с натрупване):", act.CumulativeValue);
            if (act.CumulativeOutsideContractValue.GetValueOrDefault() != 0)
            {
                AddResultLine("в т.ч. извън договора:", act.CumulativeOutsideContractValue);
            }
            AddResultLine("Стойност по договора (без ДДС и непредвидени):", act.ContractValue);
            AddResultLine("Остатък по договора:", act.RemainingContractValue);

            ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
        }

        /// <summary>
        /// Branch rows get only a code and a name, in bold on the group colour. Other rows fill all
        /// ten columns, with the current value in column 10.
        /// </summary>
        private void AddActRow(ActRowModel row)
        {
            if (row.IsBranch == true)
            {
                ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 10, 1);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 10, 1, 22);

                ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, new object[] { row.Code, row.RowName });
            }
            else
            {
                ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, new object[]
                {
                    row.Code, row.RowName, row.RowDimension, row.UnitPrice,
                    row.ContractQuantity, row.PreviousQuantity, row.CurrentQuantity,
                    row.TotalExecutedQuantity, row.RemainingQuantity, row.CurrentValue
                });
            }
        }

        /// <summary>
        /// Puts the label under Описание and the amount in column 10, under Стойност, with the
        /// cells in between empty.
        /// </summary>
        private void AddResultLine(string label, double? value)
        {
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 10, 1);
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                new object[] { null, label, null, null, null, null, null, null, null, value });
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

        /// <summary>
        /// Column numbers used only for the index row under the header, following the header order
        /// 1 to 10.
        /// </summary>
        private enum excelColumns
        {
            Code = 1, Name = 2, Dimension = 3, UnitPrice = 4,
            ContractQuantity = 5, PreviousQuantity = 6, CurrentQuantity = 7,
            TotalExecutedQuantity = 8, RemainingQuantity = 9, CurrentValue = 10,
        }
    }
}
