/*
 * Builds a one-sheet workbook that lists every estimate row with its quantity and prices. For each
 * row it also splits the direct cost into labour, materials, mechanization, five custom resource
 * columns, other, additional and profit. The constructor creates the package and its single
 * worksheet. SetPageSetup must run first, because it stores the EstimatingModel that AddHeader
 * reads for the custom captions and AddFooter reads for the footer. AddHeader, then AddRow once
 * per row, then AddFooter all write at the shared rowIndex cursor, and Save and Dispose end the
 * package's life.
 */
using PEModel;
using QualeTo;
using System;

namespace PEExport
{
    public class DirectValuesTableExcelExportModel : ExcelExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        /// <summary>
        /// Null until SetPageSetup runs; AddHeader and AddFooter dereference it, so calling either
        /// of them earlier throws a NullReferenceException.
        /// </summary>
        private EstimatingModel estimatingModel;

        public override string Title
        {
            get { return "Разбивка на преките разходи"; }
        }
        public override string Description
        {
            get
            {
                return "Този експорт съдържа структурата на сметката, като за всяка позиция са дадени в допълнине преките разходи за труд, материали, механизация, други, допълнителни и печалба.";
            }
        }

        /// <summary>
        /// Next sheet row to write, starting at 1; every line-writing helper takes it by ref, so
        /// the header, the rows and the footer share one cursor.
        /// </summary>
        private int rowIndex = 1;

        public DirectValuesTableExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            // The worksheet kept here is the only one the export writes to, and GetWorksheet hands
            // out this same instance.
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
                0.78m,
                0.39m,
                1.1m,
                0.5m,
                0.39m,
                0.39m,
                XlsxOrientation.Landscape,
                XlsxPaperSize.A4);
        }
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            // Clone rows get a blank spacer line first and are shaded over the same 18-column span
            // as the header row; all other rows get double height instead.
            if (row is CloneModel)
            {
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 18, 1, 22);
            }
            else
            {
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }

            // The argument order is the column order, 18 values for columns 1 to 18 of
            // excelColumns, so adding or moving a value means changing the header captions, the
            // widths and the enum together.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                row.PathCode,
                row.RowName,
                row.RowDimension,
                row.Quantity,
                row.UnitPrice,
                row.TotalPriceWithProfit,
                row.DirectPrice,
                row.DirectWorkPrice,
                row.DirectMaterialPrice,
                row.DirectMechanizationPrice,
                row.DirectCustomResource01Price,
                row.DirectCustomResource02Price,
                row.DirectCustomResource03Price,
                row.DirectCustomResource04Price,
                row.DirectCustomResource05Price,
                row.DirectOtherPrice,
                row.AdditionalPrice,
                row.Profit);
        }
        internal override void AddHeader()
        {
            // Eighteen widths, one per excelColumns member, with the description column widest at
            // 37.57.
            ExcelStyleHelper.SetColumnsWidth(
                excelWorksheet,
                10, 37.57, 5, 8.43, 8, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57, 8.57);            

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // The title goes in column 8, inside the 18-column span, and is right-aligned.
            excelWorksheet.Cells[rowIndex, 8].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 8].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, 8].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
            excelWorksheet.Cells[rowIndex, 8].Value = Title.ToUpper();

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // Bold, shading and centring are set on the cursor row before AddLine writes the
            // captions there, because AddLine takes the cursor by ref.
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 18, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 18, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 18, XlsxHorizontalAlignment.Center, 1);

            // The captions for columns 11 to 15 are read from the estimate's CustomResourcesModel
            // rather than fixed, so they need SetPageSetup to have stored the model.
            var custom01 = estimatingModel.CustomResourcesModel.CustomType01;
            var custom02 = estimatingModel.CustomResourcesModel.CustomType02;
            var custom03 = estimatingModel.CustomResourcesModel.CustomType03;
            var custom04 = estimatingModel.CustomResourcesModel.CustomType04;
            var custom05 = estimatingModel.CustomResourcesModel.CustomType05;

            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                "Номер",
                "Описание",
                "м-ка",
                "к-во",
                "Ед. цена",
                "Цена",
                "Преки",
                "Труд",
                "Мат.",
                "Мех.",
                custom01,
                custom02,
                custom03,
                custom04,
                custom05,
                "Други",
                "Допълн.",
                "Печалба");

            // The index row is built from excelColumns, the same 18 columns the captions and the
            // rows use.
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));

            excelWorksheet.Column((int)excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center; 
        }
        internal override void AddFooter()
        {
            // A blank line separates the last data row from the standard footer, which is built
            // from the stored model's InfoModel.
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

        /// <summary>
        /// One-based sheet column numbers that fix the order of the captions, the widths and the
        /// AddLine arguments in AddRow.
        /// </summary>
        private enum excelColumns
        {
            PathCode = 1,
            Name = 2,
            Dimension = 3,
            Quantity = 4,
            UnitPrice = 5,
            Price = 6,
            Direct = 7,
            Work = 8,
            Material = 9,
            Mechanization = 10,
            Custom01 = 11,
            Custom02 = 12,
            Custom03 = 13,
            Custom04 = 14,
            Custom05 = 15,
            Other = 16,
            Additional = 17,
            Profit = 18
        }
    }
}
