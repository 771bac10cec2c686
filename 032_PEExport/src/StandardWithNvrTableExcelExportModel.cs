/*
 * Writes a nine-column labour sheet on landscape A4. Each position shows its number, code,
 * description, unit and quantity, followed by its unit time, units per 8 hours, total hours and
 * days. It follows the same sequence as the other sheets: SetPageSetup stores the model and sets
 * the page, AddHeader writes the captions, AddRow writes one line per row through the shared
 * rowIndex cursor, and AddFooter closes the sheet. Group rows (CloneModel) get a blank line and a
 * coloured band, while every other row is written at double height.
 */
using System.IO;
using PEModel;
using QualeTo;

namespace PEExport
{
    /// <summary>
    /// Експорт на таблица труд
    /// </summary>
    public class StandardWithNvrTableExcelExportModel : ExcelExportModelBase
    {
        /// <summary>
        /// Values are 1-based column numbers; AddColumnIndexes uses this enum to number the
        /// columns.
        /// </summary>
        private enum excelColumns
        {
            PathCode = 1,
            Code = 2,
            Name = 3,
            Dimension = 4,
            Quantity = 5,
            Nvr = 6,
            NI = 7,
            Hours = 8,
            Days = 9
        }

        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title
        {
            get { return "Таблица труд"; }
        }
        
        public override string Description
        {
            get
            {
                return "Този експорт съдържа стандартната струкура на сметката (номер, основание, описание, м-ка и к-во). " +
                    "В допълнение са дадени парамери, като Нвр, НИ, Ч.Ч. (човеко - часове) и Ч.Д. (човеко - дни).";
            }
        }

        /// <summary>
        /// Текущ индекс на ред в excel
        /// </summary>        
        int rowIndex = 1;

        /// <summary>
        /// Конструктор
        /// </summary>
        public StandardWithNvrTableExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            estimatingModel = model;

            // Unlike the quantity sheet, this one uses landscape orientation and its own margin
            // values.
            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel,
                Title, 0.78M,
                0.39M, 1.10M, 0.50M, 0.39M, 0.39M, XlsxOrientation.Landscape, XlsxPaperSize.A4);
        }

        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            #region Логика за обработка на типа на реда
            bool isSemiFullRow = false; 
            // Only CloneModel rows are treated as group rows; every other row is written as a
            // normal position.
            if (row is CloneModel)
            {
                isSemiFullRow = true;
            }
            #endregion

            #region Проверява и добавя празен ред
            if (isSemiFullRow)
            {
                // A blank line separates the group, and the row the group line will use is
                // coloured with Days as the bound column.
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)StandardWithNvrTableExcelExportModel.excelColumns.Days, 1, 22);
            }
            else
            {
                // Normal rows get double height on the row that AddLine fills next.
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }
            #endregion

            // Nvr comes from UnitExecutionTime, НИ from UnitsPer8h, Ч.Ч. from TotalExecutionTime
            // and Ч.Д. from ExecutionDays, in column order.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                row.PathCode, row.Code, row.RowName, row.RowDimension, row.Quantity,
                row.UnitExecutionTime, row.UnitsPer8h, row.TotalExecutionTime, row.ExecutionDays);
        }

        internal override void AddHeader()
        {
            // Widths are set before anything is written, one value per column in enum order, with
            // the description column the widest.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 12D, 12D, 71.29D, 5D, 10D, 10, 10D, 10D, 10D);

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            excelWorksheet.Cells[rowIndex, (int)StandardWithNvrTableExcelExportModel.excelColumns.Name].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, (int)StandardWithNvrTableExcelExportModel.excelColumns.Name].Style.Font.Size = 18;
            // The sheet title is placed in the Name column, right-aligned and at size 18.
            excelWorksheet.Cells[rowIndex, (int)StandardWithNvrTableExcelExportModel.excelColumns.Name].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
            excelWorksheet.Cells[rowIndex, (int)StandardWithNvrTableExcelExportModel.excelColumns.Name].Value = "ПРОИЗВОДИТЕЛНОСТ";

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            
            // The caption row is bolded, coloured and centred before AddLine writes it and moves
            // the cursor.
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, (int)StandardWithNvrTableExcelExportModel.excelColumns.Days, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)StandardWithNvrTableExcelExportModel.excelColumns.Days, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)StandardWithNvrTableExcelExportModel.excelColumns.Days, XlsxHorizontalAlignment.Center, 1);
            
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                "Номер", "Код", "Описание", "м-ка", "к-во", "Нвр", "НИ", "Ч.Ч.", "Ч.Д.");
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(StandardWithNvrTableExcelExportModel.excelColumns));

            // Centres the whole Dimension column, data rows included.
            excelWorksheet.Column((int)StandardWithNvrTableExcelExportModel.excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        }

        internal override void AddFooter()
        {
            // An extra blank line separates the last row from the footer.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            // Uses the estimatingModel stored by SetPageSetup, so SetPageSetup must run before
            // this.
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
