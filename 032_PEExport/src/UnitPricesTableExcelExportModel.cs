/*
 * Writes a sixteen-column landscape sheet that breaks each position's unit price into direct costs
 * by category. The categories are work, material, mechanization, five custom resource types and
 * other, followed by the additional costs and the profit. The captions of the five custom columns
 * come from the model's CustomResourcesModel in AddHeader, so SetPageSetup, which stores the
 * model, must run before AddHeader as well as before AddFooter. Rows are written through the
 * shared rowIndex cursor: group rows (CloneModel) get a blank line and a coloured band, and all
 * other rows are written at double height.
 */
using System.IO;
using PEModel;
using QualeTo;

namespace PEExport
{
    /// <summary>
    /// Експорт на единични цени
    /// </summary>
    public class UnitPricesTableExcelExportModel : ExcelExportModelBase
    {
        /// <summary>
        /// Values are 1-based column numbers, and Custom01 to Custom05 occupy columns 9 to 13.
        /// </summary>
        private enum excelColumns
        {
            PathCode = 1,
            Name = 2,
            Dimension = 3,
            UnitPrice = 4,
            Direct = 5,
            Work = 6,
            Material = 7,
            Mechanization = 8,
            Custom01 = 9,
            Custom02 = 10,
            Custom03 = 11,
            Custom04 = 12,
            Custom05 = 13,
            Other = 14,
            Additional = 15,
            Profit = 16
        }

        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title
        {
            get { return "Единични цени"; }
        }

        public override string Description
        {
            get
            {
                return "Таблица с разбивка на единичните цени по позиции. Тази разбивка включва разходите за труд, материали, механизация и други. " +
                    "Също така и необходимите начисления.";
            }
        }

        /// <summary>
        /// Текущ индекс на ред в excel
        /// </summary>        
        int rowIndex = 1;

        /// <summary>
        /// Конструктор
        /// </summary>
        public UnitPricesTableExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            estimatingModel = model;

            // Landscape A4 with the same margin values as the labour sheet.
            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel,
                Title, 0.78M,
                0.39M, 1.10M, 0.50M, 0.39M, 0.39M, XlsxOrientation.Landscape, XlsxPaperSize.A4);
        }

        /// <summary>
        /// The customResources argument is not read here; the custom captions come from
        /// estimatingModel in AddHeader.
        /// </summary>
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
                // A blank line separates the group. Its row is coloured with Custom03, column 11,
                // as the bound, while the caption row uses Profit, column 16.
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)UnitPricesTableExcelExportModel.excelColumns.Custom03, 1, 22);
            }
            else
            {
                // Normal rows get double height on the row that AddLine fills next.
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }
            #endregion

            // The sixteen values follow excelColumns order: number, name, unit, unit price with
            // profit, direct total, the eight direct categories, other, additional and profit.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                row.PathCode, row.RowName, row.RowDimension, row.UnitPriceWithProfitRate,
                row.UnitDirectPrice, row.UnitDirectWorkPrice, row.UnitDirectMaterialPrice,
                row.UnitDirectMechanizationPrice, row.UnitDirectCustomResource01Price,
                row.UnitDirectCustomResource02Price, row.UnitDirectCustomResource03Price,
                row.UnitDirectCustomResource04Price, row.UnitDirectCustomResource05Price,
                row.UnitDirectOtherPrice, row.UnitAdditionalPrice, row.UnitProfit);
        }

        internal override void AddHeader()
        {
            // Sixteen widths in column order; every price column gets the same width.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 12D, 55D, 5D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D, 8.29D);

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // The title goes into the UnitPrice column, right-aligned at size 18, so it extends
            // left over the description.
            excelWorksheet.Cells[rowIndex, (int)UnitPricesTableExcelExportModel.excelColumns.UnitPrice].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, (int)UnitPricesTableExcelExportModel.excelColumns.UnitPrice].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, (int)UnitPricesTableExcelExportModel.excelColumns.UnitPrice].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
            excelWorksheet.Cells[rowIndex, (int)UnitPricesTableExcelExportModel.excelColumns.UnitPrice].Value = this.Title.ToUpper();

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // The whole caption row, up to Profit, is bolded, coloured and centred before AddLine
            // writes it.
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, (int)UnitPricesTableExcelExportModel.excelColumns.Profit, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)UnitPricesTableExcelExportModel.excelColumns.Profit, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, (int)UnitPricesTableExcelExportModel.excelColumns.Profit, XlsxHorizontalAlignment.Center, 1);

            // This dereferences estimatingModel, which stays null unless SetPageSetup has already
            // run.
            string CR1 = estimatingModel.CustomResourcesModel.CustomType01;
            string CR2 = estimatingModel.CustomResourcesModel.CustomType02;
            string CR3 = estimatingModel.CustomResourcesModel.CustomType03;
            string CR4 = estimatingModel.CustomResourcesModel.CustomType04;
            string CR5 = estimatingModel.CustomResourcesModel.CustomType05;

            // The captions follow excelColumns order, with the five custom type names in columns 9
            // to 13.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                "Номер",
                "Описание",
                "м-ка", "Ед. цена", "Преки",
                "Труд", "Мат.", "Мех.",
                CR1, CR2, CR3, CR4, CR5, "Други",
                "Допълн.", "Печалба");
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(UnitPricesTableExcelExportModel.excelColumns));

            // Centres the whole Dimension column, data rows included.
            excelWorksheet.Column((int)UnitPricesTableExcelExportModel.excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        }

        internal override void AddFooter()
        {
            // An extra blank line separates the last row from the standard footer.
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
    }
}
