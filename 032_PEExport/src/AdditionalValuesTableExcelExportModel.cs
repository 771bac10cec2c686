/*
 * Writes the estimate tree to one worksheet and splits each position's price into direct and
 * additional parts: labour, materials, mechanization, five custom resources, other and profit.
 * SetPageSetup must run first, since it stores the estimating model that AddHeader and AddFooter
 * read. The header must come before the rows, as both write at the shared cursor rowIndex. The
 * footer goes after the last row, before Save.
 */
namespace PEExport
{
    using PEModel;
    using QualeTo;

    public class AdditionalValuesTableExcelExportModel : ExcelExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;

        /// <summary>
        /// Set only by SetPageSetup and null until then.
        /// </summary>
        private EstimatingModel estimatingModel;

        public override string Title
        {
            get { return "Разбивка на допълнителните разходи"; }
        }

        public override string Description
        {
            get { return "Този експорт съдържа структурата на сметката, като за всяка позиция са дадени в допълнине допълнителните разходи за труд, материали, механизация, други, допълнителни и печалба."; }
        }

        public AdditionalValuesTableExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];

            // Sets the name again to the title the sheet was added under.
            excelWorksheet.Name = Title;
        }

        /// <summary>
        /// Supplies the number row under the header through AddColumnIndexes.
        /// </summary>
        private enum excelColumns
        {
            PathCode = 1, Name = 2, Dimension = 3, Quantity = 4, UnitPrice = 5, Price = 6,
            Direct = 7, Additional = 8, Work = 9, Material = 10, Mechanization = 11,
            Custom01 = 12, Custom02 = 13, Custom03 = 14, Custom04 = 15, Custom05 = 15,
            Other = 17, Profit = 18
        }

        private int rowIndex = 1;

        internal override void SetPageSetup(EstimatingModel model)
        {
            estimatingModel = model;
            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title, 0.78M, 0.39M, 1.10M, 0.50M, 0.39M, 0.39M, XlsxOrientation.Landscape, XlsxPaperSize.A4);
        }

        /// <summary>
        /// Clone rows are preceded by a blank line and take the group colour; other rows get double
        /// height. Either way the row receives eighteen values in header order.
        /// </summary>
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            if (row is CloneModel)
            {
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 13, 1, 22);
            }
            else
            {
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }

            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, new object[]
                {
                    row.PathCode, row.RowName, row.RowDimension, row.Quantity, row.UnitPrice,
                    row.TotalPriceWithProfit, row.DirectPrice, row.AdditionalPrice, row.AdditionalWorkPrice, row.AdditionalMaterialPrice,
                    row.AdditionalMechanizationPrice, row.AdditionalCustomResource01Price, row.AdditionalCustomResource02Price, row.AdditionalCustomResource03Price,
                    row.AdditionalCustomResource04Price, row.AdditionalCustomResource05Price, row.AdditionalOtherPrice, row.Profit
                });
        }

        internal override void AddHeader()
        {
            // Eighteen widths, one per header column.
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, new double[] { 10, 37.57, 5, 8.43, 8, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57 });

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // The title sits in column 9, near the middle of the eighteen columns, centred across
            // the selection.
            excelWorksheet.Cells[rowIndex, 9].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 9].Style.Font.Size = 18f;
            excelWorksheet.Cells[rowIndex, 9].Style.HorizontalAlignment = XlsxHorizontalAlignment.CenterContinuous;
            excelWorksheet.Cells[rowIndex, 9].Value = Title.ToUpper();

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 18, 1, 22);
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 18, 1);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 18, XlsxHorizontalAlignment.Center, 1);

            // The five custom-resource captions come from the estimating model, so they follow the
            // names the model defines.
            string c1 = estimatingModel.CustomResourcesModel.CustomType01;
            string c2 = estimatingModel.CustomResourcesModel.CustomType02;
            string c3 = estimatingModel.CustomResourcesModel.CustomType03;
            string c4 = estimatingModel.CustomResourcesModel.CustomType04;
            string c5 = estimatingModel.CustomResourcesModel.CustomType05;

            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, new object[]
                {
                    "Номер", "Описание", "м-ка", "к-во", "Ед. цена", "Цена",
                    "Преки", "Допълн.", "Труд", "Мат.", "Мех.", c1, c2, c3, c4, c5, "Други", "Печалба"
                }
            );

            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));

            // Centres the whole unit column, data rows included.
            excelWorksheet.Column(3).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        }

        /// <summary>
        /// A blank row, then the standard footer from the model info, which SetPageSetup must
        /// already have stored.
        /// </summary>
        internal override void AddFooter()
        {
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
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
    }
}
