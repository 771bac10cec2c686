/*
 * Produces the standard priced bill of quantities: one A4 portrait sheet with seven columns for
 * number, code, description, unit, quantity, unit price with profit and total with profit.
 * SetPageSetup must run before AddFooter, which reads the stored EstimatingModel's InfoModel.
 * AddHeader writes the title, the captions and the index row, AddRow writes one line per call, and
 * AddFooter appends the standard footer, all at the shared rowIndex cursor.
 */
using System;
using PEModel;
using QualeTo;

namespace PEExport
{
    public class PriceTableExcelExportModel : ExcelExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        /// <summary>
        /// Set by SetPageSetup and read only by AddFooter.
        /// </summary>
        private EstimatingModel estimatingModel;

        public override string Title
        {
            get { return "Количествено стойностна сметка"; }
        }
        public override string Description
        {
            get
            {
                return "Количествено стойностна сметка, която съдържа стандартните колони: позиция, основание, описание, м-кя, к-во, ед.ц. и общо.";
            }
        }

        /// <summary>
        /// Shared write cursor, passed by ref to the helpers; it starts at sheet row 1.
        /// </summary>
        private int rowIndex = 1;
        
        public PriceTableExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            estimatingModel = model;
            ExcelStyleHelper.SetPageSetup(
                excelWorksheet,
                estimatingModel.InfoModel,
                Title,
                0.39m,
                0.39m,
                0.75m,
                0.78m,
                0.78m,
                0.39m,
                XlsxOrientation.Portrait,
                XlsxPaperSize.A4);
        }
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            // Clone rows get a blank spacer line and shading over the seven columns; other rows
            // are set to double height.
            if (row is CloneModel)
            {
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 7, 1, 22);
            }
            else
            {
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }

            // Column 6 (excelColumns.UnitPrice) gets UnitPriceWithProfitRate and column 7
            // (excelColumns.Price) gets TotalPriceWithProfit, so both price columns already
            // include profit.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                row.PathCode,
                row.Code,
                row.RowName,
                row.RowDimension,
                row.Quantity,
                row.UnitPriceWithProfitRate,
                row.TotalPriceWithProfit);
        }
        internal override void AddHeader()
        {
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // The title goes in column 3, the description column and the widest one at 37, and is
            // centred there.
            excelWorksheet.Cells[rowIndex, 3].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 3].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, 3].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, 3].Value = Title.ToUpper();

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);


            // Styling is set on the cursor row before the captions are written to it. The
            // alignment calls run in order, so the later ones override the centring from the first
            // on the cells they cover.
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 7, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 7, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 7, XlsxHorizontalAlignment.Center, 1);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 2, XlsxHorizontalAlignment.Left, 1);
            excelWorksheet.Cells[rowIndex, 4].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                "Номер",
                "Основание",
                "Описание",
                "м-ка",
                "к-во",
                "Цена",
                "Общо");

            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));

            // Seven widths, one per excelColumns member, with 37 for the description.
            ExcelStyleHelper.SetColumnsWidth(
                excelWorksheet,
                10, 10, 37, 5, 9, 8, 11);

            excelWorksheet.Column((int)excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        }
        internal override void AddFooter()
        {
            // Unlike the direct-values export, no blank line is added before the footer.
            ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
        }
        public override void Save(string path)
        {
            excelPackage.SaveAs(new System.IO.FileInfo(path));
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
        /// One-based column numbers; UnitPrice and Price hold the values with profit written by
        /// AddRow.
        /// </summary>
        private enum excelColumns
        {
            PathCode = 1,
            Code = 2,
            Name = 3,
            Dimension = 4,
            Quantity = 5,
            UnitPrice = 6,
            Price = 7
        }
    }
}
