/*
 * Writes a scheduling sheet with one line per estimate row. Each line holds the path code, code,
 * name, unit and quantity, the labour hours and machine hours, and text lists of workers and
 * machines with their computed amounts. The helper methods use RowAnalisys resources filtered by
 * ResourceType. Clone, empty and flat rows give zero or empty values. SetPageSetup stores the
 * model that AddFooter later reads, and AddRow is called once per row after AddHeader.
 */
namespace PEExport
{
    using System.IO;
    using System.Linq;
    using PECore;
    using PEModel;

    using QualeTo;

    /// <summary>
    /// The excelColumns enum covers the first seven columns. The header and AddRow also write the
    /// workers and machines captions and values as an eighth and ninth column.
    /// </summary>
    public class TableWithResourcesExportModel : ExcelExportModelBase
    {
        private enum excelColumns
        {
            PathCode = 1,
            Code = 2,
            Name = 3,
            Dimension = 4,
            Quantity = 5,
            WorkHours = 6,
            MashineHours = 7,
        }

        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title => "Сметка с хора и механизация";
        public override string Description => "Сметка за правене на график с хора и механизация.";

        private int rowIndex = 1;

        public TableWithResourcesExportModel()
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
        /// Every row type, including clones, is written through the same nine-value line. The
        /// helpers supply zeros or empty text where a row type has no resources.
        /// </summary>
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            if (row is CloneModel)
            {
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                // The colored band spans 9 columns, the same as the header.
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 9, 1, 22);
            }
            else
            {
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }

            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                row.PathCode,
                row.Code,
                row.RowName,
                row.RowDimension,
                row.Quantity,
                this.GetWorkHours(row),
                this.GetMashineHours(row),
                this.GetWorkers(row),
                this.GetMashines(row));
        }

        /// <summary>
        /// The title sits in column 3, the wide description column, instead of column 1.
        /// </summary>
        internal override void AddHeader()
        {
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            excelWorksheet.Cells[rowIndex, 3].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 3].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, 3].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, 3].Value = this.Title.ToUpper();
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 9, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 9, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 2, XlsxHorizontalAlignment.Left, 1);
            excelWorksheet.Cells[rowIndex, 4].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Номер", "Основание", "Описание", "м-ка", "к-во", "Ч.Ч.", "М.Ч", "Работници [ч.д.]", "Машини [мсм]");
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 10, 10, 37, 8, 10, 10, 10, 15, 15);
            this.excelWorksheet.Column(4).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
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
            return this.excelWorksheet;
        }

        /// <summary>
        /// Labour hours are TotalExecutionTime taken as it is. Empty and flat rows, and rows
        /// without a value, give 0. Clones are not excluded here, so a clone shows its own
        /// TotalExecutionTime.
        /// </summary>
        private double GetWorkHours(RowBase rowBase)
        {
            if (rowBase is EmptyRowModel)
            {
                return 0;
            }

            if (rowBase is FlatRowModel)
            {
                return 0;
            }

            if (!rowBase.TotalExecutionTime.HasValue)
            {
                return 0;
            }

            return rowBase.TotalExecutionTime.Value;
        }

        /// <summary>
        /// Machine hours are taken from the single mechanization resource with the largest
        /// quantity, not from a sum of all of them.
        /// </summary>
        private double GetMashineHours(RowBase rowBase)
        {
            if (rowBase is CloneModel)
            {
                return 0;
            }

            if (rowBase is EmptyRowModel)
            {
                return 0;
            }

            if (rowBase is FlatRowModel)
            {
                return 0;
            }

            if (rowBase.RowAnalisys == null)
            {
                return 0;
            }

            if (rowBase.RowAnalisys.Resources == null)
            {
                return 0;
            }

            System.Collections.Generic.IEnumerable<ResourceModel> mechanization = rowBase.RowAnalisys.Resources.Where(resource => resource.ResourceType == ResourceType.Mechanization);

            if (mechanization == null || !mechanization.Any())
            {
                return 0;
            }

            // Starts at 0, so mechanization quantities of zero or less leave the result at 0.
            double maxQuantity = 0;

            foreach (var mech in mechanization)
            {
                if (mech.Quantity > maxQuantity)
                {
                    maxQuantity = mech.Quantity;
                }
            }

            // Scales the largest machine quantity by the row quantity and by 8. For example, a
            // largest quantity of 0.5 and a row quantity of 10 give 0.5 × 10 × 8 = 40.
            return maxQuantity * rowBase.Quantity.Value * 8;
        }

        /// <summary>
        /// Builds one "name[amount];" entry for each manual-labour resource. Every entry ends with
        /// a semicolon, including the last one.
        /// </summary>
        private string GetWorkers(RowBase rowBase)
        {
            if (rowBase is CloneModel)
            {
                return string.Empty;
            }

            if (rowBase is EmptyRowModel)
            {
                return string.Empty;
            }

            if (rowBase is FlatRowModel)
            {
                return string.Empty;
            }

            if (rowBase.RowAnalisys == null)
            {
                return string.Empty;
            }

            if (rowBase.RowAnalisys.Resources == null)
            {
                return string.Empty;
            }

            System.Collections.Generic.IEnumerable<ResourceModel> workers = rowBase.RowAnalisys.Resources.Where(resource => resource.ResourceType == ResourceType.Work);

            if (workers == null || !workers.Any())
            {
                return string.Empty;
            }

            string result = string.Empty;

            foreach (var worker in workers)
            {
                // Worker amount = resource quantity × row quantity ÷ 8, rounded by Math.Round with
                // round-half-to-even. For example, 2.5 × 20 ÷ 8 = 6.25 gives 6, and an exact 2.5
                // would give 2.
                result += $"{worker.ResourceName}[{System.Math.Round((worker.Quantity * rowBase.Quantity.Value) / 8)}];";
            }

            return result;
        }

        /// <summary>
        /// Uses the same filtering and entry format as GetWorkers, but for mechanization resources
        /// and without dividing by 8.
        /// </summary>
        private string GetMashines(RowBase rowBase)
        {
            if (rowBase is CloneModel)
            {
                return string.Empty;
            }

            if (rowBase is EmptyRowModel)
            {
                return string.Empty;
            }

            if (rowBase is FlatRowModel)
            {
                return string.Empty;
            }

            if (rowBase.RowAnalisys == null)
            {
                return string.Empty;
            }

            if (rowBase.RowAnalisys.Resources == null)
            {
                return string.Empty;
            }

            System.Collections.Generic.IEnumerable<ResourceModel> mechanization = rowBase.RowAnalisys.Resources.Where(resource => resource.ResourceType == ResourceType.Mechanization);

            if (mechanization == null || !mechanization.Any())
            {
                return string.Empty;
            }
            var result = string.Empty;
            foreach (var mech in mechanization)
            {
                // Machine amount = resource quantity × row quantity, rounded half-to-even. For
                // example, 0.3 × 15 = 4.5 gives 4.
                result += $"{mech.ResourceName}[{System.Math.Round(mech.Quantity * rowBase.Quantity.Value)}];";  
            }

            return result;
        }
    }
}
