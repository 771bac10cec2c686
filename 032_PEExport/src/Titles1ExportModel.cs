/*
 * Writes a one-column sheet that holds only the row names of the estimate. SetPageSetup stores the
 * model and sets up an A4 portrait page. AddHeader writes the title and a single caption. AddRow
 * then adds one double-height line per row. Clone rows are skipped entirely, and AddFooter writes
 * nothing.
 */
namespace PEExport
{
    using System.IO;
    using PECore;
    using PEModel;
    using QualeTo;

    public class Titles1ExportModel : ExcelExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title => "Експорт на описание";

        public override string Description => "Експорт само на описанията на ксс.";

        private int rowIndex = 1;

        public Titles1ExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(this.Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = this.Title;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            this.estimatingModel = model;
            ExcelStyleHelper.SetPageSetup(
                excelWorksheet,
                estimatingModel.InfoModel,
                this.Title,
                0.39M,
                0.39M,
                0.75M,
                0.78M,
                0.78M,
                0.39M,
                XlsxOrientation.Portrait,
                XlsxPaperSize.A4);
        }

        /// <summary>
        /// Takes only RowName. Code, quantity and resources are not written.
        /// </summary>
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            // Returns before any styling is applied, so a clone leaves no blank or colored line,
            // and the cursor does not move.
            if (row is CloneModel)
            {
                return;
            }

            // The height is set on the cursor row before AddLine writes into it.
            ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, row.RowName);
        }

        /// <summary>
        /// Everything is styled with a column count of 1, since the sheet has only the description
        /// column.
        /// </summary>
        internal override void AddHeader()
        {
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            excelWorksheet.Cells[rowIndex, 1].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 1].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, 1].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, 1].Value = this.Title.ToUpper();
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 1, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 1, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 1, XlsxHorizontalAlignment.Left, 1);
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Описание");
            // One wide column holds the descriptions. There is no column-index row here, unlike
            // the other sheets.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 67);
        }

        internal override void AddFooter()
        {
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
            return this.excelWorksheet;
        }
    }
}
