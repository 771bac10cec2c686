/*
 * Builds a one-sheet workbook that lists each estimate row with its code, description, unit,
 * quantity, unit execution time and comma-joined lists of mechanization, materials and essential
 * materials. SetPageSetup must run first because it stores the EstimatingModel and sets up the
 * page. AddHeader writes the title and column captions. AddRow is then called once per row, and
 * Save and Dispose finish the package. Every write goes through ExcelStyleHelper with the shared
 * rowIndex cursor passed by ref, so the helper decides where the next line lands and the order of
 * calls is the order of rows on the sheet.
 */
namespace PEExport
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using PECore;
    using PEExport.EstimatingExport;
    using PEModel;
    using QualeTo;

    /// <summary>
    /// Keeps its own package, worksheet and row cursor, so each instance produces exactly one
    /// independent workbook.
    /// </summary>
    public class MechanizationAndMaterialsExportModel : ExcelExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        /// <summary>
        /// Assigned only in SetPageSetup. Until that call runs it stays null.
        /// </summary>
        private EstimatingModel estimatingModel;

        public override string Title => "Експорт на материали и механизация.";

        public override string Description => "Този експорт включва допълнителни колони с опис на механизацията и опис на материалите. Освен тях експорта включва и норма време, основание, описание, мярка и количество. Целта е да има единен експорт подходящ за импорт към график.";

        /// <summary>
        /// Shared row cursor for every write. It starts at 1 because worksheet rows here are
        /// addressed from 1.
        /// </summary>
        private int rowIndex = 1;

        /// <summary>
        /// Column numbers follow the order of the values passed to AddLine. Code is written first
        /// and lands in column 1, EsentialMaterials is written eighth and lands in column 8.
        /// </summary>
        private enum excelColumns
        {
            Code = 1,
            RowName = 2,
            RowDimension = 3,
            Quantity = 4,
            Nvr = 5,
            Mechanization = 6,
            Materials = 7,
            EsentialMaterials = 8,
        }

        /// <summary>
        /// The sheet just added is the only one in the new package, so it is read back at index 1
        /// and renamed to the title.
        /// </summary>
        public MechanizationAndMaterialsExportModel()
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
                XlsxOrientation.Landscape,
                XlsxPaperSize.A3);
        }

        /// <summary>
        /// Choosing row styling and choosing content are two separate steps. A CloneModel gets a
        /// blank separator line, then a colored band as wide as the excelColumns enum, and is then
        /// written like a standard row. Every other row type gets double height first. A row that
        /// matches none of the type checks still has its height set but gets no content.
        /// </summary>
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            if (row is CloneModel)
            {
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                // rowIndex has already moved past the blank line here, so the color falls on the
                // row that the clone itself is written to next.
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, EnumHelper.GetCount(typeof(excelColumns)), 1, 22);
            }
            else
            {
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }

            if (row is RowModel || row is CloneModel)
            {
                AddStandardRow(row, customResources);
            }

            if (row is FlatRowModel)
            {
                AddFlatRow(row);
            }

            if (row is EmptyRowModel)
            {
                AddEmptyRow(row);
            }
        }

        /// <summary>
        /// Flat rows have no analysis. The four resource and time columns are filled with empty
        /// strings so the row still spans all eight columns.
        /// </summary>
        private void AddFlatRow(RowBase row)
        {
            ExcelStyleHelper.AddLine(
                    excelWorksheet,
                    ref rowIndex,
                    row.Code,
                    row.RowName,
                    row.RowDimension,
                    row.Quantity,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty);
        }

        private void AddEmptyRow(RowBase row)
        {
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// The three Get helpers build their cell text from the row's RowAnalisys resources, split
        /// by ResourceType.
        /// </summary>
        private void AddStandardRow(RowBase row, CustomResourcesModel customResources)
        {
            ExcelStyleHelper.AddLine(
                                    excelWorksheet,
                                    ref rowIndex,
                                    row.Code,
                                    row.RowName,
                                    row.RowDimension,
                                    row.Quantity,
                                    row.UnitExecutionTime,
                                    this.GetMechanization(row),
                                    this.GetMaterials(row),
                                    this.GetEsentialMaterials(row));
        }

        /// <summary>
        /// Column widths are set before any content is written. The order of widths follows the
        /// excelColumns enum.
        /// </summary>
        internal override void AddHeader()
        {
            ExcelStyleHelper.SetColumnsWidth(
            excelWorksheet,
            15, // Основание
            50, // Описание,
            5, // мярка
            10,  // количество
            10, // Норма време
            50, // Механизация
            50, // Материали
            50);  // Основни Материали

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            excelWorksheet.Cells[rowIndex, 1].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 1].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, 1].Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
            excelWorksheet.Cells[rowIndex, 1].Value = this.Title.ToUpper();
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            // Bold and color are applied to the row at the cursor before AddLine fills it, so the
            // caption row written next gets this styling.
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 41, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 41, 1, 22);
            ExcelStyleHelper.AddLine(
                                    excelWorksheet,
                                    ref rowIndex,
                                    "Основание",
                                    "Описание",
                                    "м-ка",
                                    "к-во",
                                    "Нвр",
                                    "Механизация",
                                    "Материали",
                                    "Основни материали");
            // The helper writes a row of column index numbers under the captions, taken from the
            // excelColumns enum.
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));
            this.excelWorksheet.Column(3).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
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
           this.excelPackage.Dispose();
        }

        public override XlsxWorksheet GetWorksheet()
        {
            return this.excelWorksheet;
        }

        private string GetMaterials(RowBase row)
        {
            // Returns an empty string when there is no analysis or no resource list. Otherwise it
            // joins the names of all resources of the materials type. For example, two such
            // resources named A and B give "A, B". If there are none, joining an empty list gives
            // an empty string.
            if (row.RowAnalisys == null || row.RowAnalisys.Resources == null || row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Material) == null)
            {
                return string.Empty;
            }

            List<string> materials = row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Material).Select(r => r.ResourceName).ToList();
            return string.Join(", ", materials);
        }

        private string GetEsentialMaterials(RowBase row)
        {
            if (row.RowAnalisys == null || row.RowAnalisys.Resources == null || row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Material) == null)
            {
                return string.Empty;
            }

            // Casts to RowModel and hands the text over to SignificantMaterialsHelper with the
            // limit argument 40.
            return SignificantMaterialsHelper.GetSignificantMaterials((RowModel)row, 40);
        }

        private string GetMechanization(RowBase row)
        {
            // Works the same way as GetMaterials, but for resources of the mechanization type.
            if (row.RowAnalisys == null || row.RowAnalisys.Resources == null || row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Mechanization) == null)
            {
                return string.Empty;
            }

            List<string> mechanization = row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Mechanization).Select(r => r.ResourceName).ToList();
            return string.Join(", ", mechanization);
        }
    }
}
