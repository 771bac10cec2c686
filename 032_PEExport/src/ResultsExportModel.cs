/*
 * Writes a single summary sheet of final totals. Direct, additional and overall prices are split
 * into labour, materials, machinery and other, followed by the percentage rates, the profit total,
 * the addon charges given to the constructor, and the counts of hours, days, clones and rows. All
 * of this content is written in AddHeader and read from the EstimatingModel stored by
 * SetPageSetup, so SetPageSetup must be called before AddHeader and AddFooter. AddRow ignores the
 * rows, which means the sheet depends only on totals the model already holds.
 */
namespace PEExport
{
    using System.IO;
    using PECore;
    using PEModel;
    using QualeTo;

    /// <summary>
    /// A plain carrier for one charge line, holding a description, a value and a result. All three
    /// are supplied ready-made as strings.
    /// </summary>
    public class AddonResultModel
    {
        private string description;

        private string value;

        private string result;

        public string Description { get; set; }

        public string Value { get; set; }

        public string Result { get; set; }
    }

    /// <summary>
    /// Column layout: the description goes in column 1, then the total and its split into labour,
    /// materials, mechanization and other.
    /// </summary>
    public class ResultsExportModel : ExcelExportModelBase
    {
        private enum excelColumns
        {
            Description = 1,
            Sum,
            Work,
            Material,
            Mehanization,
            Others
        }

        /// <summary>
        /// Comes from the params constructor. Calling it with no arguments gives an empty array,
        /// and then no addon lines are written.
        /// </summary>
        private AddonResultModel[] _addons;
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        private EstimatingModel estimatingModel;

        public override string Title => "Крайни резултати";
        public override string Description => "Крайни резултати и тяхната разбивка по труд, материали и т.н. подредени по преки, допълнителни и общо.";

        private int rowIndex = 1;

        public ResultsExportModel(params AddonResultModel[] addons)
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(this.Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = this.Title;
            this._addons = addons;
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
        /// Left empty on purpose in effect: every value on this sheet comes from the model's
        /// totals, not from individual rows.
        /// </summary>
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
        }

        /// <summary>
        /// Reads estimatingModel throughout, so it throws NullReferenceException if SetPageSetup
        /// has not run first.
        /// </summary>
        internal override void AddHeader()
        {
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            excelWorksheet.Cells[rowIndex, 2].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 2].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, 2].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Cells[rowIndex, 2].Value = this.Title.ToUpper();
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 6, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 6, 1, 22);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 6, XlsxHorizontalAlignment.Left, 1);
            // Applied after the left alignment, so the first two caption cells end up with right
            // alignment.
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 2, XlsxHorizontalAlignment.Right, 1);
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, string.Empty, "Обшо", "Труд", "Мат.", "Мех.", "Други");
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 30, 12, 12, 12, 12, 12);
            this.excelWorksheet.Column(4).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            // Each totals line matches the caption order: label, total, labour, materials,
            // mechanization, other.
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                "Преки разходи",
                this.estimatingModel.DirecetPrice,
                this.estimatingModel.DirectWorkPrice,
                this.estimatingModel.DirectMaterialPrice,
                this.estimatingModel.DirectMechanizationPrice,
                this.estimatingModel.DirectOtherPrice);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                "Допълнителни разходи",
                this.estimatingModel.AdditionalPrice,
                this.estimatingModel.AdditionalWorkPrice,
                this.estimatingModel.AdditionalMaterialPrice,
                this.estimatingModel.AdditionalMechanizationPrice,
                this.estimatingModel.AdditionalOtherPrice);
            // A line with no label that shows the additional-cost rates as percentages under their
            // columns. For example, a WorkRate of 0.5 appears as "50 %" in the labour column.
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                string.Empty,
                string.Empty,
                $"{this.estimatingModel.AdditionalValues.WorkRate * 100} %",
                $"{this.estimatingModel.AdditionalValues.MaterialRate * 100} %",
                $"{this.estimatingModel.AdditionalValues.MechanizationRate * 100} %",
                $"{this.estimatingModel.AdditionalValues.OtherRate * 100} %");
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                "Общо",
                this.estimatingModel.TotalPrice,
                this.estimatingModel.TotalWorkPrice,
                this.estimatingModel.TotalMaterialPrice,
                this.estimatingModel.TotalMechanizationPrice,
                this.estimatingModel.TotalOtherPrice);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            // Only the label and the total are written, so the four split columns stay empty on
            // this line.
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                "Общо с печалба",
                this.estimatingModel.TotalPriceWithProfitWithoutAddons);
            ExcelStyleHelper.AddLine(
                            excelWorksheet,
                            ref rowIndex,
                            "Начисления");
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            // Result goes in the total column and Value goes in the labour column next to it. This
            // reverses the order in which the fields are declared.
            foreach (AddonResultModel addon in _addons)
            {
                ExcelStyleHelper.AddLine(
                    excelWorksheet,
                    ref rowIndex,
                    addon.Description,
                    addon.Result,
                    addon.Value);
            }

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // Comes after the addon lines, so the grand total including charges sits below the
            // charges that make it up.
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                "Общо с начисления",
                this.estimatingModel.TotalPriceWithProfit);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            // The hour, day and count figures are placed in the sixth column, the one captioned
            // for other costs. Empty strings fill the columns in between.
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                "Човеко часове",
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                this.estimatingModel.TotalExecutionTime);
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                "Човеко дни",
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                this.estimatingModel.ExecutionDays);
            // The counts are converted to strings before writing, while hours and days are passed
            // as they are.
            ExcelStyleHelper.AddLine(
                            excelWorksheet,
                            ref rowIndex,
                            "Брой клонове",
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            this.estimatingModel.CloneCount.ToString());
            ExcelStyleHelper.AddLine(
                excelWorksheet,
                ref rowIndex,
                "Брой редове",
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                this.estimatingModel.RowCount.ToString());
        }

        /// <summary>
        /// Relies on estimatingModel, so SetPageSetup must also have run before this.
        /// </summary>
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
    }
}
