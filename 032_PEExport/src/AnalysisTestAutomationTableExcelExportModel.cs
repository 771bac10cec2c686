/*
 * Builds a one-sheet workbook that checks the unit-price analysis of each estimate item. The
 * spreadsheet recomputes every figure with a formula in column G, puts the program's own value in
 * column H, and writes a G=H comparison in column I. AddHeader writes a block at the top whose
 * COUNTIF formulas count the TRUE and FALSE results in column I. AddRow then writes, for each
 * item, a title, one block per resource group present, an overhead block, a summary block and a
 * final unit price. All writers share the rowIndex field, which they advance as they go, and later
 * formulas reference row numbers recorded while earlier blocks were written. The call order is
 * therefore SetPageSetup, AddHeader, AddRow for each item, AddFooter, Save and finally Dispose.
 */
using PECore;
using PEModel;
using QualeTo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PEExport
{
    /// <summary>
    /// Implements the ExcelExportModelBase hooks over one package and worksheet that the class
    /// creates itself and releases in Dispose.
    /// </summary>
    public class AnalysisTestAutomationTableExcelExportModel : ExcelExportModelBase
    {
        /// <summary>
        /// Excel пакет, върху който ще се създава файла
        /// </summary>
        private XlsxPackage excelPackage;
        /// <summary>
        /// Работен лист в Excel файла
        /// </summary>
        private XlsxWorksheet excelWorksheet;

        /// <summary>
        /// Assigned only in SetPageSetup and read in AddFooter, so AddFooter depends on
        /// SetPageSetup having run first.
        /// </summary>
        private EstimatingModel estimatingModel;

        /// <summary>
        /// Заглавие на отчета
        /// </summary>
        public override string Title { get { return "Тестови автоматизации: анализни цени"; } }

        /// <summary>
        /// Описание на отчета
        /// </summary>
        public override string Description { get { return "Тестова автоматизация за проверка на изчислителният модел за пресмятане на анализни цени."; } }

        /// <summary>
        /// Текущо индекс на ред. Един метод го променя, а второто под него го използва и го завишава
        /// </summary>
        private int rowIndex = 1;
        /// <summary>
        /// Индекс на колоните. Тази ENUM се ползва при задаване на заглавният ред
        /// </summary>
        private enum excelColumns
        {
            /// <summary>
            /// The values are 1-based worksheet column numbers, so they can be cast and used
            /// directly as indexes into Cells. AddHeader also passes this type to AddColumnIndexes.
            /// </summary>
            Code = 1,
            Name = 2,
            Dimension = 3,
            Quantity = 4,
            K = 5,
            UnitPrice = 6,
            Excel = 7,
            PE = 8,
            Test = 9
        }

        public AnalysisTestAutomationTableExcelExportModel()
        {
            // A fresh package gets a single sheet named after Title. That sheet is then fetched by
            // index 1, which is the first sheet in this collection.
            excelPackage = new XlsxPackage();
            excelPackage.Workbook.Worksheets.Add(Title);
            excelWorksheet = excelPackage.Workbook.Worksheets[1];
            excelWorksheet.Name = Title;
        }

        /// <summary>
        /// Задаване на настройките на страницата
        /// </summary>
        internal override void SetPageSetup(EstimatingModel model)
        {
            // Kept for AddFooter, which reads InfoModel from it.
            estimatingModel = model;

            ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title,
                                        0.39M, 0.39M, 0.75M, 0.78M,
                                        0.78M, 0.39M, XlsxOrientation.Landscape, XlsxPaperSize.A4);
        }

        /// <summary>
        /// Добавя ред за анализ в Excel файла
        /// </summary>
        internal override void AddRow(RowBase row, CustomResourcesModel customResources)
        {
            // Null rows and rows that are not RowModel are skipped and write nothing, so rowIndex
            // does not move.
            if (row == null)
            {
                return;
            }

            if (!(row is RowModel))
            {
                //Тази класа по дефаулт не поема абстрактни редове
                return;
            }

            //Индекси на всички редове от групата с ресурси
            int labourIndex = -1;
            // Each of these stays -1 when its group is absent. Otherwise it holds the row number
            // of the group's header, whose column G contains that group's sum.
            // PrintAdditionalPrices and PrintSummary reference these rows in their formulas.
            int materialIndex = -1;
            int mechanizationIndex = -1;
            int otherIndex = -1;

            //Площадка с анализни цени
            if (row.RowAnalisys == null)
            {
                // An item without analysis resources is skipped before anything is printed, so it
                // leaves no rows in the sheet.
                return;
            }
            if (row.RowAnalisys.Resources == null)
            {
                return;
            }
            if (row.RowAnalisys.Resources.Count == 0)
            {
                return;
            }

            // The field rowIndex is passed by ref, so every Print method moves the shared row
            // counter and the next block starts where the previous one ended.
            PrintTitle(row, excelWorksheet, ref rowIndex);

            //Труд
            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Work) > 0)
            {
                // The row is captured before PrintPart writes, so it is the group's header row
                // rather than one of its resource lines.
                labourIndex = rowIndex;
                PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Work);
            }
            //Материали
            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Material) > 0)
            {
                materialIndex = rowIndex;
                PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Material);
            }
            //Механизация
            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Mechanization) > 0)
            {
                mechanizationIndex = rowIndex;
                PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Mechanization);
            }
            //Други
            if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Other) > 0)
            {
                otherIndex = rowIndex;
                PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Other);
            }

            //Допълнителни разходи
            int additionalIndex = rowIndex;
            // Captured before PrintAdditionalPrices runs, so it points at the overhead header row
            // whose G cell sums the overhead lines.
            PrintAdditionalPrices(row, excelWorksheet, ref rowIndex,
                                    labourIndex, materialIndex, mechanizationIndex, otherIndex);

            //Общо
            PrintSummary(row, excelWorksheet, customResources, ref rowIndex,
                        labourIndex, materialIndex, mechanizationIndex, otherIndex, additionalIndex);

            //Цена за единица
            PrintSum(row, excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Добавя заглавен ред
        /// </summary>
        internal override void AddHeader()
        {
            //Заглавие на страницата
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)excelColumns.Test, 1, 22);
            // Writes the report title in large bold text in column A of the first row.
            excelWorksheet.Cells[rowIndex, 1].Style.Font.Bold = true;
            excelWorksheet.Cells[rowIndex, 1].Style.Font.Size = 18;
            excelWorksheet.Cells[rowIndex, 1].Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
            excelWorksheet.Cells[rowIndex, 1].Value = Title.ToUpper();
            // Dimension and K are centered for the whole column, which includes every analysis row
            // written later.
            excelWorksheet.Column((int)excelColumns.Dimension).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            excelWorksheet.Column((int)excelColumns.K).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            //Три празни реда
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            //ОБщ цвят
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)excelColumns.Test, 1, 22);
            //Всичко на реда е получерно
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, (int)excelColumns.Test, 1);

            //Обяснителен текст
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Резултати от стартиранта тестова автоматизация:");

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)excelColumns.Test, 1, 34);
            // Adds the two cells directly below, passed plus failed, to give the number of tests
            // run. For example, with rowIndex 6 the formula is =A7+A8.
            excelWorksheet.Cells[rowIndex, 1].Formula = string.Format("={0}{1}+{0}{2}", "A", rowIndex + 1, rowIndex + 2);
            excelWorksheet.Cells[rowIndex, 2].Value = "Пуснати изчислителни тестове";
            rowIndex++;

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)excelColumns.Test, 1, 34);
            excelWorksheet.Cells[rowIndex, 1].Formula = "=COUNTIF(I:I,TRUE)";
            excelWorksheet.Cells[rowIndex, 2].Value = "Минали теста";
            rowIndex++;

            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)excelColumns.Test, 1, 34);
            // Counts the failed comparisons, meaning the lines where the spreadsheet figure and
            // the program figure differ.
            excelWorksheet.Cells[rowIndex, 1].Formula = "=COUNTIF(I:I,FALSE)";
            excelWorksheet.Cells[rowIndex, 2].Value = "Провалени теста";
            rowIndex++;

            //Три празни реда
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

            //Всичко е получерно
            ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, (int)excelColumns.Test, 1);
            //ОБщ цвят
            ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, (int)excelColumns.Test, 1, 22);

            //Хоризонтално подравняване
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 9, XlsxHorizontalAlignment.Center, 1);
            ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 2, XlsxHorizontalAlignment.Left, 1);
            excelWorksheet.Cells[rowIndex, (int)excelColumns.Quantity].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            //Заглавни клетки
            ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, new object[] { "Осн.", "Описание", "м-ка", "РН", "К", "Цена", "Excel", "PE", "Срав" });

            //Индекс на колоните. Първи ред е заполнен само с индексите
            ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));

            double[] columnWith = new double[] { 12, 42.57, 5, 9.14, 4.29, 7.71, 9, 9, 9 };
            ExcelStyleHelper.SetColumnsWidth(excelWorksheet, columnWith);

            //Два празни реда
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        internal override void AddFooter()
        {
            // Uses estimatingModel, which only SetPageSetup assigns.
            ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
        }

        /// <summary>
        /// Записва Excel пакета върху зададеният път
        /// </summary>
        public override void Save(string path)
        {
            // Writes the whole package to the given path, so every row has to be added before this
            // call.
            excelPackage.SaveAs(new FileInfo(path));
        }

        /// <summary>
        /// Освобождаване на всички ресурси
        /// </summary>
        public override void Dispose()
        {
            // Releases the package, so Save must come before this.
            excelPackage.Dispose();
        }

        /// <summary>
        /// Печат на заглавния ред в анализ
        /// </summary>
        /// <param name="row"> ред </param>
        /// <param name="excelWorksheet"> работен лист</param>
        /// <param name="currentIndex"> текущ ред</param>
        private void PrintTitle(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
        {
            excelWorksheet.Cells[currentIndex, 1].Value = row.RowName;
            using (XlsxRange range = excelWorksheet.Cells[currentIndex, 1, currentIndex, 9])
            {
                range.Style.Font.Bold = true;
                range.Style.Fill.PatternType = XlsxFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
            }

            currentIndex++;
            //Код, отиграващ ролята на ключ за съпоставяне в старият и новият изчислителни модели
            string code = string.IsNullOrEmpty(row.Code) ? string.Format("Позиция: {0}", row.PathCode) : string.Format("Позиция: {0}, Основание: {1}", row.PathCode, row.Code);
            // When Code is empty only the position path is shown. Otherwise the code is appended,
            // for example "Позиция: 1.2, Основание: X".
            excelWorksheet.Cells[currentIndex, 1].Value = code;
            // Column G of the second title line shows the item's unit of measure.
            excelWorksheet.Cells[currentIndex, 7].Value = string.Format("за {0}", row.RowDimension);

            excelWorksheet.Cells[currentIndex, 1].Style.Font.Bold = true;
            excelWorksheet.Cells[currentIndex, 7].Style.Font.Bold = true;
            excelWorksheet.Cells[currentIndex, 7].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;

            // AddRow passes rowIndex itself as currentIndex, so these calls advance the same
            // counter that currentIndex refers to.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Печатане на част от анализната цена (ресурси, допълнителни, обща сума и т.н)
        /// </summary>
        /// <param name="row"> ред</param>
        /// <param name="Worksheet"> работен лист</param>
        /// <param name="currentIndex"> текущ ред</param>
        /// <param name="part"> група ресурси</param>
        private void PrintPart(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex, ResourceType part)
        {
            //Група ресурси
            IEnumerable<ResourceModel> resources = row.RowAnalisys.Resources.Where(r => r.ResourceType == part);
            // The filter is lazy, so Any, Count and foreach each run it over Resources again.
            // AddRow only calls this method for groups that have resources, which means this
            // return serves other callers.
            if (!resources.Any())
            {
                return;
            }

            //Заглавие на групата ресурси
            string partName = "Труд";
            // Starts as "Труд", and the switch replaces it for each known group type.
            double partPrice = 0;
            switch (part)
            {
                case ResourceType.Work:
                    partName = "Труд";
                    partPrice = row.RowAnalisys.DirectPriceForWork;
                    break;
                case ResourceType.Material:
                    partName = "Материали";
                    partPrice = row.RowAnalisys.DirectPriceForMaterial;
                    break;
                case ResourceType.Mechanization:
                    partName = "Механизация";
                    partPrice = row.RowAnalisys.DirectPriceForMechanization;
                    break;
                case ResourceType.Other:
                    partName = "Други";
                    partPrice = row.RowAnalisys.DirectPriceForOther;
                    break;
            }
            Worksheet.Cells[currentIndex, 2].Value = partName;
            // The header sums the G cells of the resource lines that follow. For example, a header
            // on row 20 with 3 resources gives =SUM(G21:G23).
            Worksheet.Cells[currentIndex, 7].Formula = string.Format("=SUM({0}{1}:{0}{2})", "G", currentIndex + 1, currentIndex + resources.Count());
            // The program's direct price for this group, to be compared with the G sum.
            Worksheet.Cells[currentIndex, 8].Value = partPrice;
            // TRUE when the formula result in G equals the program value in H. AddHeader counts
            // these results.
            Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);

            using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 9])
            {
                range.Style.Font.Bold = true;
            }
            //Труд е първата печатаща се част, затова за нея се написва формула с #на ред, преди данните да бъдат отпечатани
            //За останалите нулата в клетката е достатъчна
            if (part == ResourceType.Work)
            {
                // rowIndex is the same storage as currentIndex here, so this sums the Quantity
                // cells of the labour lines below. For example, a header on row 20 with 2 labour
                // lines gives =SUM(D21:D22).
                Worksheet.Cells[currentIndex, 4].Formula = string.Format("=SUM({0}{1}:{0}{2})", "D", rowIndex + 1, rowIndex + resources.Count());
                Worksheet.Cells[currentIndex, 4].Style.Numberformat.Format = "# ##0.0000";
            }

            //Части от групата ресурси
            foreach (ResourceModel resource in resources)
            {
                // Advancing before writing leaves the header on its own row and puts each resource
                // on the next one.
                currentIndex++;
                Worksheet.Cells[currentIndex, 1].Value = resource.Code;
                Worksheet.Cells[currentIndex, 2].Value = resource.ResourceName;
                Worksheet.Cells[currentIndex, 3].Value = resource.ResourceDimension;
                Worksheet.Cells[currentIndex, 4].Value = resource.Quantity;
                Worksheet.Cells[currentIndex, 5].Value = resource.K;
                Worksheet.Cells[currentIndex, 6].Value = resource.UnitPrice;

                // Line price is quantity × K × unit price, rounded to 2 places. For example, 2.5 ×
                // 1 × 12.40 gives 31.00.
                Worksheet.Cells[currentIndex, 7].Formula = string.Format("=ROUND({0}{3}*{1}{3}*{2}{3},2)", "D", "E", "F", currentIndex);
                // The program's computed price for this resource, compared in column I.
                Worksheet.Cells[currentIndex, 8].Value = resource.Price;
                Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);

                Worksheet.Cells[currentIndex, 4].Style.Numberformat.Format = "# ##0.0000";
                Worksheet.Cells[currentIndex, 5].Style.Numberformat.Format = "# ##0";
            }

            // Leaves blank rows after the group, so the next group header starts below them.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Печат на допълнителните разходи
        /// </summary>
        /// <param name="row"> ред</param>
        /// <param name="Worksheet"> работен лист</param>
        /// <param name="currentIndex"> текущ ред</param>
        /// <param name="workIndex"> ред, изчисляващ сумата на труд</param>
        /// <param name="materialIndex"> ред, изчисляващ сумата на материали</param>
        /// <param name="mechanizationInxed"> ред, изчисляващ сумата на механизация</param>
        /// <param name="otherIndex"> ред, изчисляващ сумата на други</param>
        private void PrintAdditionalPrices(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex,
                                            int workIndex, int materialIndex, int mechanizationInxed, int otherIndex)
        {
            //Броя на допълнителните разходи, които ще са в групата
            int parts = 0;
            // Row numbers start at 1, so a positive index means the group was printed and will get
            // an overhead line below.
            if (workIndex > 0)
            {
                parts++;
            }
            if (materialIndex > 0)
            {
                parts++;
            }
            if (mechanizationInxed > 0)
            {
                parts++;
            }
            if (otherIndex > 0)
            {
                parts++;
            }

            //Заглавие
            Worksheet.Cells[currentIndex, 2].Value = "Допълнителни разходи";
            // The overhead lines are written one per present group directly under this header. For
            // example, labour and materials on a header at row 40 give parts = 2 and
            // =SUM(G41:G42).
            Worksheet.Cells[currentIndex, 7].Formula = string.Format("=SUM(G{0}:G{1})", currentIndex + 1, currentIndex + parts);
            // The program's total overhead for the item.
            Worksheet.Cells[currentIndex, 8].Value = row.UnitAdditionalPrice;
            Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);

            using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Bold = true;
            }

            //Върху труд
            if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Work).Count() > 0)
            {
                // This checks the same condition that set workIndex in AddRow, so the number of
                // lines written matches the count used in the SUM above.
                currentIndex++;
                Worksheet.Cells[currentIndex, 2].Value = "върху Труд";
                Worksheet.Cells[currentIndex, 3].Value = "%";
                // The rate is shown as a percentage, and the G formula divides by 100 again. For
                // example, a rate of 0.1 is shown as 10, and on a labour sum of 250.00 the
                // overhead is ROUND(10*250/100,2) = 25.00.
                Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.WorkRate * 100;
                // F links to column G of the labour group header, so the overhead is based on the
                // recomputed group sum.
                Worksheet.Cells[currentIndex, 6].Formula = "=G" + workIndex.ToString();
                Worksheet.Cells[currentIndex, 7].Formula = string.Format("=ROUND(D{0}*F{0}/100,2)", currentIndex);
                Worksheet.Cells[currentIndex, 8].Value = row.UnitAdditionalWorkPrice;
                Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);
            }
            //Върху материали
            if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Material).Count() > 0)
            {
                currentIndex++;
                Worksheet.Cells[currentIndex, 2].Value = "върху Материали";
                Worksheet.Cells[currentIndex, 3].Value = "%";
                Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.MaterialRate * 100;
                // F links to the materials group header sum.
                Worksheet.Cells[currentIndex, 6].Formula = "=G" + materialIndex.ToString();
                Worksheet.Cells[currentIndex, 7].Formula = string.Format("=ROUND(D{0}*F{0}/100,2)", currentIndex);
                Worksheet.Cells[currentIndex, 8].Value = row.UnitAdditionalMaterialPrice;
                Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);
            }
            //Върху механизация
            if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Mechanization).Count() > 0)
            {
                currentIndex++;
                Worksheet.Cells[currentIndex, 2].Value = "върху Механизация";
                Worksheet.Cells[currentIndex, 3].Value = "%";
                Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.MechanizationRate * 100;
                // F links to the mechanization group header sum.
                Worksheet.Cells[currentIndex, 6].Formula = "=G" + mechanizationInxed.ToString();
                Worksheet.Cells[currentIndex, 7].Formula = string.Format("=ROUND(D{0}*F{0}/100,2)", currentIndex);
                Worksheet.Cells[currentIndex, 8].Value = row.UnitAdditionalMechanizationPrice;
                Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);
            }
            //Върху други
            if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Other).Count() > 0)
            {
                currentIndex++;
                Worksheet.Cells[currentIndex, 2].Value = "върху Други";
                Worksheet.Cells[currentIndex, 3].Value = "%";
                Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.OtherRate * 100;
                // F links to the "other" group header sum.
                Worksheet.Cells[currentIndex, 6].Formula = "=G" + otherIndex.ToString();
                Worksheet.Cells[currentIndex, 7].Formula = string.Format("=ROUND(D{0}*F{0}/100,2)", currentIndex);
                Worksheet.Cells[currentIndex, 8].Value = row.UnitAdditionalOtherPrice;
                Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);
            }

            // Leaves blank rows after the overhead lines, ahead of the summary block.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Печат на общо
        /// </summary>
        /// <param name="row"> ред</param>
        /// <param name="Worksheet"> работен лист</param>
        /// <param name="customResources"> ценови модел</param>
        /// <param name="currentIndex"> текущ ред</param>
        /// <param name="workIndex"> ред, изчисляващ сумата на труд</param>
        /// <param name="materialIndex"> ред, изчисляващ сумата на материали</param>
        /// <param name="mechanizationIndex"> ред, изчисляващ сумата на механизация</param>
        /// <param name="otherIndex"> ред, изчисляващ сумата на други</param>
        /// <param name="additionalIndex"> ред, изичсляващ сумата на допълнителните разходи</param>
        private void PrintSummary(RowBase row, XlsxWorksheet Worksheet, CustomResourcesModel customResources, ref int currentIndex,
                                    int workIndex, int materialIndex, int mechanizationIndex, int otherIndex, int additionalIndex)
        {
            int directIndex = 0;

            //Заглавие
            Worksheet.Cells[currentIndex, 2].Value = "Общо";
            using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Bold = true;
            }

            //Преки
            currentIndex++;
            // The "преки" row number is kept because the "общо" and profit rows below reference
            // its G cell.
            directIndex = currentIndex;
            Worksheet.Cells[currentIndex, 2].Value = "преки";
            //Всички стойности от преките
            Worksheet.Cells[currentIndex, 7].Formula = ExcelFormulaHelper.GetFormulaFromIndexes("G", workIndex, materialIndex, mechanizationIndex, otherIndex);
            // The program's direct unit price, compared with the G formula that ExcelFormulaHelper
            // builds from the group header rows.
            Worksheet.Cells[currentIndex, 8].Value = row.UnitDirectPrice;
            Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);

            //Допълнителни
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "допълнителни";
            // Refers to the G cell of the overhead header row captured in AddRow.
            Worksheet.Cells[currentIndex, 7].Formula = "G" + additionalIndex.ToString();
            Worksheet.Cells[currentIndex, 8].Value = row.UnitAdditionalPrice;
            Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);

            //Общо
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "общо";
            Worksheet.Cells[currentIndex, 7].Formula = string.Format("G{0} + G{1}", directIndex, additionalIndex);
            // The program figure for this line is the sum of the program's direct and overhead
            // unit prices.
            Worksheet.Cells[currentIndex, 8].Value = row.UnitDirectPrice + row.UnitAdditionalPrice;
            Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);

            //Печалба
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "печалба";
            Worksheet.Cells[currentIndex, 3].Value = "%";
            // The profit percentage comes from ProfitHelper, based on the item's profit setting
            // and the custom resources passed to AddRow.
            Worksheet.Cells[currentIndex, 4].Value = ProfitHelper.GetDefinition(row.AdditionalValues.Profit, customResources);
            // The profit base is direct plus overhead, taken from the "преки" row and the overhead
            // header row.
            Worksheet.Cells[currentIndex, 6].Formula = string.Format("G{0} + G{1}", directIndex, additionalIndex);
            // For example, 8 percent on a base of 275.00 gives ROUND(8*275/100,2) = 22.00.
            Worksheet.Cells[currentIndex, 7].Formula = string.Format("=ROUND(D{0}*F{0}/100,2)", currentIndex);
            Worksheet.Cells[currentIndex, 8].Value = row.UnitProfit;
            Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);

            // Two blank rows follow the summary block. PrintSum's row offsets depend on exactly
            // this spacing.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Печат на цена за единица 
        /// </summary>
        /// <param name="row"> ред</param>
        /// <param name="Worksheet"> работен лист</param>
        /// <param name="currentIndex"> текущ ред</param>
        private void PrintSum(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex)
        {
            //Заглавие - Общо
            Worksheet.Cells[currentIndex, 2].Value = "Общо";
            //Формула - Общо = общо + печалба
            Worksheet.Cells[currentIndex, 7].Formula = string.Format("=G{0}+G{1}", currentIndex - 3, currentIndex - 2);
            // The G formula above adds the cells three and two rows up, which are the "общо" and
            // profit rows of PrintSummary, given its two trailing blank rows. If that spacing
            // changes, this formula points at the wrong rows. H holds the program's unit price
            // including profit.
            Worksheet.Cells[currentIndex, 8].Value = row.UnitPriceWithProfitRate;
            Worksheet.Cells[currentIndex, 9].Formula = string.Format("=G{0}=H{0}", currentIndex);

            // The final price row gets the same bold light-gray band as the item title, so each
            // item's analysis is framed between two shaded rows.
            using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 9])
            {
                range.Style.Font.Bold = true;
                range.Style.Fill.PatternType = XlsxFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
            }

            // Leaves blank rows before the next item's title.
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
            ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        }

        /// <summary>
        /// Exposes the worksheet the class has filled, for callers that work on the sheet directly.
        /// </summary>
        public override XlsxWorksheet GetWorksheet()
        {
            return excelWorksheet;
        }
    }
}
