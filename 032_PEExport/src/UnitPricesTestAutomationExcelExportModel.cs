/*
 * Writes a single landscape worksheet that checks each row's unit price breakdown against
 * spreadsheet formulas. For every row the program's direct costs by kind (work, material,
 * mechanization, other), additional cost and profit are written, together with its own unit price
 * and direct price. Formulas rebuild the totals, and two comparison columns check them against the
 * program's values. The header's summary block counts TRUE and FALSE results over both comparison
 * columns, so each row adds two tests. The required call order is SetPageSetup, AddHeader, AddRow
 * for each row, then AddFooter, all sharing the rowIndex cursor.
 */
using PECore;
using PEModel;
using QualeTo;
using System;
using System.IO;

namespace PEExport
{
    public class UnitPricesTestAutomationExcelExportModel : ExcelExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title => "Тестова автоматизация: Единични цени";
        public override string Description => "Тестова автоматизация за таблица с разбивка на единичните цени по позиции. Тази разбивка включва разходите за труд, материали, механизация и други. Също така и необходимите начисления.";

        /// <summary>
        /// 1-based number of the next worksheet row; each writer advances it, so the call order
        /// determines where each block lands.
        /// </summary>
        private int rowIndex = 1;

        public UnitPricesTestAutomationExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);

            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            // Stored for AddFooter, which reads its InfoModel; this method must be called before
            // the footer is written.
            estimatingModel = model;

            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title,
                                            0.78M, 0.39M, 1.10M, 0.50M, 0.39M, 0.39M,
                                            XlsxOrientation.Landscape, XlsxPaperSize.A4);
        }

        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            // Clone rows are preceded by an empty line and coloured across all fifteen columns, A
            // to O.
            if (row is CloneModel)
            {
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 15, 1);
            }
            else
            {
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }

            excelWorksheet.Cells[rowIndex, (int)excelColumns.PathCode].Value = row.PathCode;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Value = row.RowName;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Dimension].Value = row.RowDimension;
            // Unit price is direct plus additional plus profit; for example, 18 in E, 3 in J and 2
            // in K gives 23 in D.
            excelWorksheet.Cells[rowIndex, (int)excelColumns.UnitPrice].Formula = $"=E{rowIndex}+J{rowIndex}+K{rowIndex}";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Direct].Formula = $"F{rowIndex}+G{rowIndex}+H{rowIndex}+I{rowIndex}";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Work].Value = row.UnitDirectWorkPrice;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Material].Value = row.UnitDirectMaterialPrice;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Mechanization].Value = row.UnitDirectMechanizationPrice;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Other].Value = row.UnitDirectOtherPrice;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Additional].Value = row.UnitAdditionalPrice;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Profit].Value = row.UnitProfit;
            // Columns L and M hold the program's own unit price and direct price, which the check
            // columns compare against the formulas.
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PEUnitPrice].Value = row.UnitPriceWithProfitRate;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PEDirect].Value = row.UnitDirectPrice;
            // Column N compares the formula unit price in D with L, and column O compares E with
            // M. Unlike the price table sheet, every row gets both checks, including rows that are
            // not RowModel.
            excelWorksheet.Cells[rowIndex, (int)excelColumns.CheckUnitPrice].Formula = $"=D{rowIndex}=L{rowIndex}";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.CheckDirect].Formula = $"=E{rowIndex}=M{rowIndex}";

            rowIndex++;
        }

        internal override void AddHeader()
        {
            // Widths are set before any content, for the eleven columns A to K; the later columns
            // keep their default width.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 12, 55, 5, 8.29, 8.29, 8.29, 8.29, 8.29, 8.29, 8.29, 8.29);

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.UnitPrice].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.UnitPrice].Style.Font.Size = 18;
            // CenterContinuous centres the title over the empty cells next to it rather than
            // inside column D alone.
            excelWorksheet.Cells[rowIndex, (int)excelColumns.UnitPrice].Style.HorizontalAlignment = XlsxHorizontalAlignment.CenterContinuous;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.UnitPrice].Value = Title.ToUpper();
            excelWorksheet.Column((int)excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Column((int)excelColumns.Direct).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 15, 1);
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 15, 1);
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Резултати от стартиранта тестова автоматизация:");

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 15, 1, 34);
            // Tests run is the sum of the passed and failed counts written to column A of the next
            // two rows.
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PathCode].Formula = $"=A{rowIndex + 1}+A{rowIndex + 2}";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Value = "Пуснати изчислителни тестове";
            rowIndex++;

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 15, 1, 34);
            // Both check columns are counted, so a row whose two checks hold adds 2 to the passed
            // count.
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PathCode].Formula = "=COUNTIF(N:N,TRUE) + COUNTIF(O:O,TRUE)";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Value = "Минали теста";
            rowIndex++;

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 15, 1, 34);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PathCode].Formula = "=COUNTIF(N:N,FALSE) + COUNTIF(O:O,FALSE)";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Value = "Провалени теста";
            rowIndex++;

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 15, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 15, 1);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)excelColumns.Mechanization, XlsxHorizontalAlignment.Center);
            // The fifteen captions follow the excelColumns order, A to O.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Номер", "Описание", "м-ка", "Ед. цена", "Преки", "Труд", "Мат.", "Мех.", "Други", "Допълн.", "Печалба", "PE ед. цена", "PE преки", "Срав. 1", "Срав. 2");
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));
            excelWorksheet.Column((int)excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        }

        internal override void AddFooter()
        {
            // Leaves one empty row between the last data row and the standard footer.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
        }

        public override void Save(string path)
        {
            excelPackage.SaveAs(new FileInfo(path));
        }

        public override void Dispose()
        {
            excelPackage.Dispose();
        }

        public override XlsxWorksheet GetWorksheet()
        {
            return excelWorksheet;
        }

        /// <summary>
        /// Values are 1-based column numbers (PathCode is A, CheckDirect is O); the row formulas
        /// use literal letters D to O, so the member order must not change.
        /// </summary>
        private enum excelColumns
        {
            PathCode = 1,
            Name,
            Dimension,
            UnitPrice,
            Direct,
            Work,
            Material,
            Mechanization,
            Other,
            Additional,
            Profit,
            PEUnitPrice,
            PEDirect,
            CheckUnitPrice,
            CheckDirect,
        }
    }
}
