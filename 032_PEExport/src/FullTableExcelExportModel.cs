/*
 * Writes the widest export: one A3 landscape sheet with 41 columns. They cover numbering and input
 * data, percentage rates, unit and total direct costs, labour hours, unit and total additional
 * costs, and final prices with and without profit. SetPageSetup stores the EstimatingModel and
 * sets up the page, AddHeader writes a group caption row, a field caption row and an index row,
 * AddRow writes one row per call, and AddFooter adds nothing. AddRow picks how to fill a line from
 * the row's runtime type: full rows, flat rows carrying only quantity and final prices, or empty
 * rows. Every write goes through the shared rowIndex cursor, and each value's column comes from
 * the excelColumns order.
 */
using PECore;
using PEModel;
using QualeTo;
using System;

namespace PEExport
{
    public class FullTableExcelExportModel : ExcelExportModelBase
    {
        private XlsxPackage excelPackage;
        private XlsxWorksheet excelWorksheet;
        /// <summary>
        /// Set by SetPageSetup; unlike the other two exports, neither AddHeader nor AddFooter here
        /// reads it.
        /// </summary>
        private EstimatingModel estimatingModel;

        public override string Title
        {
            get { return "Пълен експорт"; }
        }
        public override string Description
        {
            get
            {
                return "Този експорт включва разбити стойности разбити по групи, като структура, единични преки разходи, единични допълнителни разходи, преки разходи, допълнителни разходи, видове печалба и т.н.";
            }
        }

        /// <summary>
        /// Shared write cursor, starting at sheet row 1, passed by ref to every line-writing
        /// helper.
        /// </summary>
        private int rowIndex = 1;
        
        public FullTableExcelExportModel()
        {
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        internal override void SetPageSetup(EstimatingModel model)
        {
            estimatingModel = model;

            // The widths from AddHeader add up to 450 units over 41 columns (100 for the first six
            // plus 35 columns of 10). A3 landscape is the largest page of the three exports.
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
                XlsxOrientation.Landscape,
                XlsxPaperSize.A3);
        }
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            if (row is CloneModel)
            {
                ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
                // The shaded span comes from EnumHelper.GetCount on excelColumns rather than a
                // literal, while AddHeader uses the literal 41 for its caption row.
                ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, EnumHelper.GetCount(typeof(excelColumns)), 1, 22);                
            }
            else
            {
                ExcelStyleHelper.SetDoubleHeight(excelWorksheet, rowIndex);
            }

            // These are separate ifs, not else-if branches. A row matching none of the four types
            // still gets the spacer or height handling above, but no line is written for it.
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
        /// Flat rows fill the six numbering and input columns, then 31 empty strings skip columns 7
        /// to 37. The unit price with profit lands in column 38 and, after two more blanks, the
        /// total with profit in column 41, as in excelColumns.
        /// </summary>
        private void AddFlatRow(RowBase row)
        {
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                    row.Path,
                    row.PathCode,
                    row.Code,
                    row.RowName,
                    row.RowDimension,
                    row.Quantity,
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    row.UnitPriceWithProfitRate,
                    "",
                    "",
                    row.TotalPriceWithProfit);
        }
        /// <summary>
        /// Writes a line with no values; the row parameter is not read.
        /// </summary>
        private void AddEmptyRow(RowBase row)
        {
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex);
        }
        /// <summary>
        /// Passes all 41 values in excelColumns order, grouped as in the header: 6 numbering and
        /// input, 5 rates, 5 unit direct, 5 direct, 4 labour time, 5 unit additional, 5 additional,
        /// 3 unit final and 3 total final. Column 11 holds what ProfitHelper.GetDefinition returns
        /// for the row's profit setting and customResources, the only use of customResources in
        /// this export.
        /// </summary>
        private void AddStandardRow(RowBase row, CustomResourcesModel customResources)
        {
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                    row.Path,
                    row.PathCode,
                    row.Code,
                    row.RowName,
                    row.RowDimension,
                    row.Quantity,

                    row.AdditionalValues.WorkRate,
                    row.AdditionalValues.MaterialRate,
                    row.AdditionalValues.MechanizationRate,
                    row.AdditionalValues.OtherRate,
                    ProfitHelper.GetDefinition(row.AdditionalValues.Profit, customResources),

                    row.UnitDirectPrice,
                    row.UnitDirectWorkPrice,
                    row.UnitDirectMaterialPrice,
                    row.UnitDirectMechanizationPrice,
                    row.UnitDirectOtherPrice,

                    row.DirectPrice,
                    row.DirectWorkPrice,
                    row.DirectMaterialPrice,
                    row.DirectMechanizationPrice,
                    row.DirectOtherPrice,

                    row.UnitExecutionTime,
                    row.UnitsPer8h,
                    row.TotalExecutionTime,
                    row.ExecutionDays,

                    row.UnitAdditionalPrice,
                    row.UnitAdditionalWorkPrice,
                    row.UnitAdditionalMaterialPrice,
                    row.UnitAdditionalMechanizationPrice,
                    row.UnitAdditionalOtherPrice,

                    row.AdditionalPrice,
                    row.AdditionalWorkPrice,
                    row.AdditionalMaterialPrice,
                    row.AdditionalMechanizationPrice,
                    row.AdditionalOtherPrice,

                    row.UnitPrice,
                    row.UnitProfit,
                    row.UnitPriceWithProfitRate,

                    row.TotalPrice,
                    row.Profit,
                    row.TotalPriceWithProfit);
        }
        internal override void AddHeader()
        {
            // 41 widths in the same groups as excelColumns, with the description column at 50 and
            // most value columns at 10.
            ExcelStyleHelper.SetColumnsWidth(
                excelWorksheet,
                5, 15, 15, 50, 5, 10,
                10, 10, 10, 10, 10,
                10, 10, 10, 10, 10,
                10, 10, 10, 10, 10,
                10, 10, 10, 10,
                10, 10, 10, 10, 10,
                10, 10, 10, 10, 10,                
                10, 10, 10,
                10, 10, 10);

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            // Unlike the other two exports, the title is anchored in column 1 and left-aligned.
            excelWorksheet.Cells[rowIndex, 1].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 1].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, 1].Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
            excelWorksheet.Cells[rowIndex, 1].Value = Title.ToUpper();

            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);


            // Bold and shading are set on the cursor row before the group captions are written
            // there; the field caption row written after it gets no row styling in this method.
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 41, 1);
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 41, 1, 22);

            // Each group caption stands over the first column of its group, and the other cells
            // stay null or empty. The groups are columns 1–2 numbering, 3–6 input, 7–11 rates,
            // 12–16 unit direct, 17–21 direct, 22–25 labour hours, 26–30 unit additional, 31–35
            // additional and 36–41 final values.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                "Номерация",
                null,
                "Входни параметри",
                null,
                null,
                null,
                "Параметри",
                null,
                null,
                null,
                null,
                "Преки единични разходи",
                null,
                null,
                null,
                null,
                "Преки разходи с количество",
                null,
                null,
                null,
                null,
                "Човеко часове", "", "", "",
                "Допълнителни единични разходи", "", "", "", "",
                "Допълнителни разходи с количество", "", "", "", "",
                "Крайни стойности с и без печалба", "", "", "", "", "");

            // One field caption per column, in the same 41-column order as excelColumns and
            // AddStandardRow.
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
                "Път",
                "Номер",
                "Основание",
                "Описание",
                "м-ка",
                "к-во",

                "% труд",
                "% мат.",
                "% мех.",
                "% усл.",
                "% печ.",

                "Ед. преки",
                "Ед. преки труд",
                "Ед. преки мат.",
                "Ед. преки мех.",
                "Ед. преки други",

                "Преки",
                "Преки труд",
                "Преки мат.",
                "Преки мех.",
                "Преки други",

                "Нвр",
                "Низр",
                "Ч.Ч.",
                "Ч.Д.",

                "Ед. доп.",
                "Ед. доп. труд",
                "Ед. доп. мат.",
                "Ед. доп. мех.",
                "Ед. доп. други",

                "Доп.",
                "Доп. труд",
                "Доп. мат.",
                "Доп. мех.",
                "Доп. други",

                "Ед. цена",
                "Ед. печ.",
                "Ед. цена с печ.",

                "Цена",
                "Печ.",
                "Цена с печ.");

            // The index row is built from excelColumns, the same 41 columns the captions and rows
            // use.
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));

            excelWorksheet.Column((int)excelColumns.RowDimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            // The quantity column and the total column of each cost group are set in bold.
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.Quantity);
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.UnitDirectPrice);
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.DirectPrice);
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.TotalExecutionTime);
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.ExecutionDays);
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.UnitAdditionalPrice);
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.AdditionalPrice);
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.UnitPriceWithProfitRate);
            ExcelStyleHelper.SetBoldToColumn(excelWorksheet, (int)excelColumns.TotalPriceWithProfit);
        }
        /// <summary>
        /// Writes nothing, so unlike the other two exports this sheet ends at the last row written.
        /// </summary>
        internal override void AddFooter()
        {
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
        /// One-based sheet column numbers. AddStandardRow, the padding in AddFlatRow, the widths
        /// and both caption rows all depend on this order, and AddRow takes its shading span from
        /// it.
        /// </summary>
        private enum excelColumns
        {
            Path = 1,
            PathCode = 2,
            Code = 3,
            RowName = 4,
            RowDimension = 5,
            Quantity = 6,

            WorkRate = 7,
            MaterialRate = 8,
            MechanizationRate = 9,
            OtherRate = 10,
            ProfitRate = 11,

            UnitDirectPrice = 12,
            UnitDirectWorkPrice = 13,
            UnitDirectMaterialPrice = 14,
            UnitDirectMechanizationPrice = 15,
            UnitDirectOtherPrice = 16,

            DirectPrice = 17,
            DirectWorkPrice = 18,
            DirectMaterialPrice = 19,
            DirectMechanizationPrice = 20,
            DirectOtherPrice = 21,

            UnitExecutionTime = 22,
            UnitsPer8h = 23,
            TotalExecutionTime = 24,
            ExecutionDays = 25,

            UnitAdditionalPrice = 26,
            UnitAdditionalWorkPrice = 27,
            UnitAdditionalMaterialPrice = 28,
            UnitAdditionalMechanizationPrice = 29,
            UnitAdditionalOtherPrice = 30,

            AdditionalPrice = 31,
            AdditionalWorkPrice = 32,
            AdditionalMaterialPrice = 33,
            AdditionalMechanizationPrice = 34,
            AdditionalOtherPrice = 35,

            UnitPrice = 36,
            UnitProfit = 37,
            UnitPriceWithProfitRate = 38,

            TotalPrice = 39,
            Profit = 40,
            TotalPriceWithProfit = 41
        }
    }
}
