/*
 * Writes a single worksheet that checks the estimate's price table against spreadsheet formulas.
 * Each estimate row gets its quantity, unit price and total as computed by the program, plus a
 * formula that multiplies quantity by unit price and a formula that compares that product with the
 * program's total. A summary block in the header counts the TRUE and FALSE results of those
 * comparisons with COUNTIF over the whole check column. Calls must run in order: SetPageSetup,
 * AddHeader, AddRow for each row, then AddFooter. The rowIndex cursor shared by these calls places
 * each block directly below the previous one.
 */
using PECore;
using PEModel;
using QualeTo;
using System;
using System.IO;

namespace PEExport
{
    public class PriceTableTestAutomationExcelExportModel : ExcelExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title => "Тестова автоматизация: КСС";
        public override string Description => "Тестова автоматизация за количествено стойностна сметка.";

        /// <summary>
        /// 1-based number of the next worksheet row to write; the header, row and footer writers
        /// all advance it, so the order of the calls fixes the sheet layout.
        /// </summary>
        private int rowIndex = 1;

        public PriceTableTestAutomationExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);

            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            // Kept for AddFooter, which reads estimatingModel.InfoModel, so this method must run
            // before the footer is written.
            estimatingModel = model;

            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title,
                                            0.39M, 0.39M, 0.75M, 0.78M, 0.78M, 0.39M,
                                            XlsxOrientation.Portrait, XlsxPaperSize.A4);
        }

        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            var rowModel = (row as RowModel);

            // A clone row is preceded by an empty line, and its own row is coloured across the
            // nine used columns, A to I.
            if (row is CloneModel)
            {
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 9, 1);
            }
            else
            {
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }

            excelWorksheet.Cells[rowIndex, (int)excelColumns.PathCode].Value = row.PathCode;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Code].Value = row.Code;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Value = row.RowName;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Dimension].Value = row.RowDimension;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Quantity].Value = row.Quantity;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.UnitPrice].Value = row.UnitPriceWithProfitRate;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PE].Value = row.TotalPriceWithProfit;

            if (rowModel != null)
            {
                // Column G is quantity times unit price; for example, a quantity of 2 in E and
                // 12.5 in F gives 25.
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Price].Formula = $"=E{rowIndex}*F{rowIndex}";
                excelWorksheet.Cells[rowIndex, (int)excelColumns.Test].Formula = $"=G{rowIndex}=H{rowIndex}";
            }

            rowIndex++;
        }

        internal override void AddHeader()
        {
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Name].Value = Title.ToUpper();
            excelWorksheet.Column((int)excelColumns.Name).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Column((int)excelColumns.Quantity).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 9, 1);
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 9, 1);
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Резултати от стартиранта тестова автоматизация:");

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 9, 1, 34);
            // The number of tests run is the sum of the passed and failed counts, which are
            // written to column A of the next two rows.
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PathCode].Formula = $"=A{rowIndex + 1}+A{rowIndex + 2}";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Code].Value = "Пуснати изчислителни тестове";
            rowIndex++;

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 9, 1, 34);
            // Counts every TRUE in column I; the text header "Срав" in that column is not a
            // boolean and is not counted.
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PathCode].Formula = "=COUNTIF(I:I,TRUE)";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Code].Value = "Минали теста";
            rowIndex++;

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 9, 1, 34);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.PathCode].Formula = "=COUNTIF(I:I,FALSE)";
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Code].Value = "Провалени теста";
            rowIndex++;

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 9, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 9, 1);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)excelColumns.Test, XlsxHorizontalAlignment.Center);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)excelColumns.Code, XlsxHorizontalAlignment.Left);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Dimension].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            // The nine captions follow the column order of excelColumns, A to I.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Номер", "Основание", "Описание", "м-ка", "к-во", "Цена", "Общо", "PE", "Срав");
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 10, 10, 37, 5, 9, 8, 11);
            excelWorksheet.Column((int)excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        }

        internal override void AddFooter()
        {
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

        private enum excelColumns
        {
            PathCode = 1,
            Code,
            Name,
            Dimension,
            Quantity,
            UnitPrice,
            Price,
            PE,
            Test,
        }
    }
}
