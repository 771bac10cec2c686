/*
 * Writes a four-column quantity sheet (number, description, unit, quantity) into the single
 * worksheet of an in-memory workbook. The overrides share a rowIndex cursor that starts at 1 and
 * is advanced by the helpers through ref. SetPageSetup must run first, because it stores the model
 * that AddFooter reads. After it come AddHeader, AddRow once per row, AddFooter, and finally Save
 * and Dispose. Group rows (CloneModel) are set off by a blank line and a coloured band, while
 * every other row is written at double height.
 */
using System.IO;
using PEModel;
using QualeTo;

namespace PEExport
{
    /// <summary>
    /// Експорт на КС
    /// </summary>
    public class QuantityTableExcelExportModel : ExcelExportModelBase
    {
        /// <summary>
        /// Values are 1-based column numbers. AddColumnIndexes receives this enum type to write the
        /// column-number row.
        /// </summary>
        private enum excelColumns
        {
            PathCode = 1,
            Name = 2,
            Dimension = 3,
            Quantity = 4
        }

        /// <summary>
        /// Created in the constructor and released in Dispose; Save writes it to disk.
        /// </summary>
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title
        {
            get { return "Количествена сметка"; }
        }
        public override string Description
        {
            get
            {
                return "Количествена сметка, която съдържа единствено номера на позицията, описанието, мярката и количеството.";
            }
        }

        /// <summary>
        /// Текущ индекс на ред в excel
        /// </summary>        
        int rowIndex = 1;

        /// <summary>
        /// Конструктор
        /// </summary>
        public QuantityTableExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            // The sheet is added under Title and then fetched back by index 1, the first and only
            // sheet of this package.
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            estimatingModel = model;

            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel,
                Title, 0.39M,
                0.39M, 0.75M, 0.78M, 0.78M, 0.39M, XlsxOrientation.Portrait, XlsxPaperSize.A4);
        }

        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            #region Логика за обработка на типа на реда
            // Only CloneModel rows are treated as group rows; every other row is written as a
            // normal position.
            bool isSemiFullRow = false; 
            if (row is CloneModel)
            {
                isSemiFullRow = true;
            }
            #endregion

            #region Проверява и добавя празен ред
            if (isSemiFullRow)
            {
                // A blank line separates each group from the rows before it. The row that the
                // group line will use is then coloured before AddLine fills it.
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Quantity, 1, 22);
            }
            else
            {
                // Normal rows get double height on the row that AddLine fills next.
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }
            #endregion

            // Values are passed in excelColumns order, and AddLine moves the cursor past the
            // written row.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, row.PathCode, row.RowName, row.RowDimension, row.Quantity);
        }

        internal override void AddHeader()
        {
            // Header layout: a blank line, the title in the Name column, two blank lines, the
            // styled caption row, then the column-number row.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            excelWorksheet.Cells[rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Name].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Name].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Name].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Name].Value = "КОЛИЧЕСТВЕНА СМЕТКА";

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // The caption row is styled before AddLine writes it, because AddLine moves the cursor
            // on.
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Quantity, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Quantity, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Name, XlsxHorizontalAlignment.Left, 1);
            excelWorksheet.Cells[rowIndex, (int)QuantityTableExcelExportModel.excelColumns.Quantity].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Номер", "Описание", "м-ка", "к-во");
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(QuantityTableExcelExportModel.excelColumns));

            // Widths are given in column order: 12, 62, 5 and 10.43.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 12D, 62D, 5D, 10.43D);
            excelWorksheet.Column((int)QuantityTableExcelExportModel.excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        }

        internal override void AddFooter()
        {
            // Uses the estimatingModel stored by SetPageSetup; calling AddFooter before
            // SetPageSetup would dereference null.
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
    }
}
