/*
 * Builds one worksheet of unit-price analyses for estimate items. Every print step writes cells
 * row by row and advances a single shared counter, rowIndex. SetPageSetup must run before AddRow
 * and AddFooter, because it stores the estimating model they read for custom type names and
 * project info. The header lands wherever rowIndex stands, so it tops the sheet only when
 * AddHeader is called before any AddRow. Each AddRow call prints one block: a title, optional
 * notes, a part per resource type present, the surcharges, a summary with profit and a shaded
 * final total.
 */
using QualeTo;
using System.Linq;
using PEModel;
using System.Drawing;
using PECore;

namespace PEExport;

/// <summary>
/// Класът служи като Export модел за анализни цени. Използва се при др. и при експорт към Excel.
/// </summary>
public class AnalysisTableExcelExportModel : ExcelExportModelBase
{
    /// <summary>
    /// Numbers the seven sheet columns from 1, in the same order as the captions AddLine writes in
    /// AddHeader; AddColumnIndexes receives this type to write the column-number row under those
    /// captions.
    /// </summary>
    private enum excelColumns
    {
        Code = 1,
        Name = 2,
        Dimension = 3,
        Quantity = 4,
        K = 5,
        UnitPrice = 6,
        Price = 7
    };

    /// <summary>
    /// Excel пакета, който се създава.
    /// </summary>
    private XlsxPackage excelPackage;

    /// <summary>
    /// Excel работен лист.
    /// </summary>
    private XlsxWorksheet excelWorksheet;

    /// <summary>
    /// Условия за вк и d и печалба.
    /// </summary>
    private EstimatingModel estimatingModel;

    /// <summary>
    /// Устанвяне на заглавието.
    /// </summary>
    public override string Title
    {
        // The title serves as the worksheet name in the constructor, is upper-cased as the caption
        // in AddHeader, and is lower-cased inside Description.
        get
        {
            return "Анализни цени";
        }
    }

    /// <summary>
    /// Установяване на описанието.
    /// </summary>
    public override string Description
    {
        get
        {
            // Built from Title, so renaming the title also changes this text.
            return $"Експорт на {Title.ToLower()}, който показва използваните ресурси, сумите по типовете им и начисленията за допълнителни разходи и печалба.";
        }
    }

    /// <summary>
    /// Създаване на модел.
    /// </summary>
    public AnalysisTableExcelExportModel() : base()
    {
        // The package owns the workbook and its single sheet until Dispose; Save writes this same
        // package to disk.
        excelPackage = new XlsxPackage();
        excelPackage.Workbook.Worksheets.Add(Title);
        excelWorksheet = excelPackage.Workbook.Worksheets[1]; // На първия лист ще работим.
        // The sheet is fetched by index right after adding it, so the name is set again on the
        // instance that all later writes use.
        excelWorksheet.Name = Title;

    }

    /// <summary>
    /// Промяна на настройките на страницата за печат.
    /// </summary>
    /// <param name="model">Условията за вк и d и печалба.</param>
    internal override void SetPageSetup(EstimatingModel model)
    {
        // Kept in a field because AddRow reads the custom type names through CustomResourcesModel
        // and AddFooter reads InfoModel; neither receives the model itself.
        estimatingModel = model;
        // The helper gets the six margin values, portrait orientation and A4 paper, together with
        // the project info and the title.
        ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title, 0.39m, 0.39m, 0.75m, 0.78m, 0.78m, 0.39m, XlsxOrientation.Portrait, XlsxPaperSize.A4);
    }

    /// <summary>
    /// Next free sheet row, starting at 1. AddRow binds each print method's ref currentIndex to
    /// this field, while ExcelStyleHelper calls inside them pass the field itself, so both names
    /// move the same counter and writes stay in sequence.
    /// </summary>
    private int rowIndex = 1;

    /// <summary>
    /// Добавя ред.
    /// </summary>
    /// <param name="row">Ред.</param>
    /// <param name="customResources">Собствени ресурси.</param>
    internal override void AddRow(RowBase row, CustomResourcesModel customResources)
    {
        // Only RowModel instances with at least one analysis resource produce output; any other
        // row adds nothing to the sheet. The code below reads RowAnalisys.Resources with no
        // further null checks, relying on these guards.
        if (row == null) return;
        if (row as RowModel == null) return;
        if (row.RowAnalisys == null) return;
        if (row.RowAnalisys.Resources == null) return;
        if (row.RowAnalisys.Resources.Count == 0) return;

        // Заглавен ред.
        PrintTitle(row, excelWorksheet, ref rowIndex);

        // Бележки, ако има такива.
        if (row.ExportNotes)
        {
            // Notes go between the title and the first resource part only when the row asks for
            // them.
            ExportNotes(row, excelWorksheet, ref rowIndex);
        }

        // Труд.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Work) > 0)
        {
            // A part is printed only when at least one resource of that type exists, and the fixed
            // order of these checks is the order the parts appear in the sheet.
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Work, "Труд");
        }

        // Материали.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Material) > 0)
        {

            // The title passed here does not reach the sheet, because PrintPart's switch sets the
            // caption for work, materials, mechanization and others itself.
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Material, "Труд");
        }

        // Механизация.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Mechanization) > 0)
        {
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Mechanization, "Труд");
        }

        // Стойности на ресурси.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType01) > 0)
        {
            // PrintPart's switch sets no caption for the five custom types, so their captions are the
            // user-defined names read from the model stored by SetPageSetup.
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType01, estimatingModel.CustomResourcesModel.CustomType01);
        }

        // Стойности на ресурси.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType02) > 0)
        {
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType02, estimatingModel.CustomResourcesModel.CustomType02);
        }

        // Стойности на ресурси.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType03) > 0)
        {
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType03, estimatingModel.CustomResourcesModel.CustomType03);
        }

        // Стойности на ресурси.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType04) > 0)
        {
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType04, estimatingModel.CustomResourcesModel.CustomType04);
        }

        // Стойности на ресурси.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType05) > 0)
        {
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType05, estimatingModel.CustomResourcesModel.CustomType05);
        }

        // Други.
        if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Other) > 0)
        {
            PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Other, "Труд");
        }

        // Начисления.
        PrintAdditionalPrices(row, excelWorksheet, ref rowIndex);

        // Обобщение.
        PrintSummary(row, excelWorksheet, ref rowIndex, customResources);

        // Общо.
        PrintSum(row, excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Добавя хедър.
    /// </summary>
    internal override void AddHeader()
    {
        // The title goes into column 2 in bold, 18 pt and centred, with empty lines above and
        // below it.
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        excelWorksheet.Cells[rowIndex, 2].Style.Font.Bold = true;
        excelWorksheet.Cells[rowIndex, 2].Style.Font.Size = 18;
        excelWorksheet.Cells[rowIndex, 2].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        excelWorksheet.Cells[rowIndex, 2].Value = Title.ToUpper();
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

        // Alignment is set on whole columns, so every later row is right-aligned in the dimension
        // and K columns, item lines included.
        excelWorksheet.Column(3).Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
        excelWorksheet.Column(5).Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
        // Bold, fill colour and alignment are applied to the current row, which AddLine fills with
        // captions right after.
        ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 7, 1);
        ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 7, 1, 22);
        ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 7, XlsxHorizontalAlignment.Right, 1);
        ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 2, XlsxHorizontalAlignment.Left, 1);
        excelWorksheet.Cells[rowIndex, 4].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;
        // The captions follow the excelColumns order: code, description, unit, quantity, K, price,
        // total.
        ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, "Осн.", "Описание", "м-ка", "РН", "К", "Цена", "Общо");
        ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));
        // Widths are given in column order, from 1 to 7, so the wide value belongs to the
        // description column.
        ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 12, 42.57, 5, 9.14, 4.29, 7.71, 9);
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Добавя футър.
    /// </summary>
    internal override void AddFooter()
    {
        // The footer is filled from the project info in the stored estimating model.
        ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
    }

    /// <summary>
    /// Записва резултатите в даден път.
    /// </summary>
    /// <param name="path">Път, в който да се запишат резултатите.</param>
    public override void Save(string path)
    {
        // Записване.
        excelPackage.SaveAs(new System.IO.FileInfo(path));
    }

    /// <summary>
    /// Освобождава ресурсите.
    /// </summary>
    public override void Dispose()
    {
        excelPackage.Dispose();
    }


    /// <summary>
    /// Печат на заглавен ред.
    /// </summary>
    /// <param name="row">Позиция.</param>
    /// <param name="excelWorksheet">Excel работен лист.</param>
    /// <param name="currentIndex">Текущ индекс.</param>
    private void PrintTitle(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
    {
        // The first title line holds the item name in column 1, with the whole seven-column band
        // bold, 8 pt and light gray.
        excelWorksheet.Cells[currentIndex, 1].Value = row.RowName;
        using (var range = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Bold = true;
            range.Style.Font.Size = 8;
            range.Style.Fill.PatternType = XlsxFillStyle.Solid;
            range.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
        }

        currentIndex++;
        // The code part is optional: with PathCode "1.2" and no Code the cell reads "Позиция:
        // 1.2"; with Code "X" it reads "Позиция: 1.2, Основание: X".
        string code = (string.IsNullOrEmpty(row.Code)) ? string.Format("Позиция: {0}", row.PathCode) : string.Format("Позиция: {0}, Основание: {1}", row.PathCode, row.Code);
        excelWorksheet.Cells[currentIndex, 1].Value = code;
        // Column 7 states the unit the analysis is priced for; a dimension of "m2" gives "за m2".
        excelWorksheet.Cells[currentIndex, 7].Value = string.Format("за {0}", row.RowDimension);
        excelWorksheet.Cells[currentIndex, 1].Style.Font.Bold = true;
        excelWorksheet.Cells[currentIndex, 7].Style.Font.Bold = true;
        excelWorksheet.Cells[currentIndex, 7].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

        // These calls pass the field rather than currentIndex; from AddRow both are the same
        // variable, so the blank lines follow the title line.
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Отпечатва бележките.
    /// </summary>
    /// <param name="row">Елемент.</param>
    /// <param name="excelWorksheet">Excel работен лист.</param>
    /// <param name="currentIndex">Текущ индекс.</param>
    private void ExportNotes(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
    {
        // A bold 8 pt caption row marks the start of the notes.
        excelWorksheet.Cells[currentIndex, 1].Value = "Бележки";
        using (var range = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Bold = true;
            range.Style.Font.Size = 8;
        }

        currentIndex++;
        // The notes cell is merged across all seven columns with wrapping, so long text breaks
        // within the table width and stays on a single sheet row.
        excelWorksheet.Cells[currentIndex, 1].Value = row.Notes;
        using (var range = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Size = 8;
            range.Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
            range.Style.VerticalAlignment = XlsxVerticalAlignment.Top;
            range.Style.WrapText = true;
            range.Merge = true;
        }

        // Moving past the notes row and then one more leaves a single blank row before the first
        // part.
        currentIndex++;
        currentIndex++;
    }

    /// <summary>
    /// Печатна ресурс.
    /// </summary>
    /// <param name="row">Работен ред.</param>
    /// <param name="Worksheet">Работен лист.</param>
    /// <param name="currentIndex">Текущо равнище.</param>
    /// <param name="part">Дейл.</param>
    /// <param name="partTitle">Заглавие на дял.</param>
    private void PrintPart(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex, ResourceType part, string partTitle = "Труд")
    {
        // The filter is repeated here, so an empty result returns without writing even if a caller
        // skips the check that AddRow makes.
        var resources = row.RowAnalisys.Resources.Where(r => r.ResourceType == part);
        if (!resources.Any()) return;

        // For the four built-in types, the heading total and caption come from the analysis'
        // direct price for that type.
        double partSum = 0;
        switch (part)
        {
            case ResourceType.Work:
                partTitle = "Труд";
                partSum = row.RowAnalisys.DirectPriceForWork;
                break;

            case ResourceType.Material:
                partTitle = "Материали";
                partSum = row.RowAnalisys.DirectPriceForMaterial;
                break;

            case ResourceType.Mechanization:
                partTitle = "Механизация";
                partSum = row.RowAnalisys.DirectPriceForMechanization;
                break;

            case ResourceType.Other:
                partTitle = "Други";
                partSum = row.RowAnalisys.DirectPriceForOther;
                break;

            case ResourceType.CustomType01:
            case ResourceType.CustomType02:
            case ResourceType.CustomType03:
            case ResourceType.CustomType04:
            case ResourceType.CustomType05:
                partSum = AnalysisCalculator.CalculateSubDirectPrice(resources.Select(r => r.Price).ToArray());
                break;
        }

        // The heading row has the caption in column 2 and the type total in column 7, and the
        // whole band is bold.
        Worksheet.Cells[currentIndex, 2].Value = partTitle;
        Worksheet.Cells[currentIndex, 7].Value = partSum;
        using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Bold = true;
        }

        // Only the work heading shows the execution time, in the quantity column with four
        // decimals.
        if (part == ResourceType.Work)
        {
            Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.ExecutionTime;
            Worksheet.Cells[currentIndex, 4].Style.Numberformat.Format = "# ##0.0000";
        }

        // The counter advances before each write, so the heading row is never overwritten; after
        // the loop it rests on the last resource row, and the blank lines below move past it.
        foreach (var item in resources)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 1].Value = item.Code;
            Worksheet.Cells[currentIndex, 2].Value = item.ResourceName;
            Worksheet.Cells[currentIndex, 3].Value = item.ResourceDimension;
            Worksheet.Cells[currentIndex, 4].Value = item.Quantity;
            Worksheet.Cells[currentIndex, 5].Value = item.K;
            Worksheet.Cells[currentIndex, 6].Value = item.UnitPrice;
            Worksheet.Cells[currentIndex, 7].Value = item.Price;
            // Quantity is shown with four decimals and K as a whole number.
            Worksheet.Cells[currentIndex, 4].Style.Numberformat.Format = "# ##0.0000";
            Worksheet.Cells[currentIndex, 5].Style.Numberformat.Format = "# ##0";
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        // Two blank lines separate this part from the next part or from the surcharges.
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Печатна допълнителните разходи.
    /// </summary>
    /// <param name="row">Работен ред.</param>
    /// <param name="Worksheet">Работен лист.</param>
    /// <param name="currentIndex">Текущо равнище.</param>
    private void PrintAdditionalPrices(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex)
    {
        // The heading row carries the total additional price for the item, and the per-type lines
        // follow beneath it.
        Worksheet.Cells[currentIndex, 2].Value = "Допълнителни разходи";
        Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalPrice;
        using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Bold = true;
        }

        // Each surcharge line appears under the same condition that AddRow uses for parts, so the
        // surcharges line up with the parts printed above.
        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Work).Count() > 0)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "върху Труд";
            Worksheet.Cells[currentIndex, 3].Value = "%";
            // Rates are multiplied by 100 and shown under a "%" sign, so a rate of 0.12 appears as
            // 12.
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.WorkRate * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalWorkPrice;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Material).Count() > 0)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "върху Материали";
            Worksheet.Cells[currentIndex, 3].Value = "%";
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.MaterialRate * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalMaterialPrice;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Mechanization).Count() > 0)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "върху Механизация";
            Worksheet.Cells[currentIndex, 3].Value = "%";
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.MechanizationRate * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalMechanizationPrice;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType01).Count() > 0)
        {
            currentIndex++;
            // Custom types use their user-defined name after "върху ", read from the model stored
            // by SetPageSetup.
            Worksheet.Cells[currentIndex, 2].Value = "върху " + estimatingModel.CustomResourcesModel.CustomType01;
            Worksheet.Cells[currentIndex, 3].Value = "%";
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.CustomRate01 * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalCustomResource01Price;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType02).Count() > 0)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "върху " + estimatingModel.CustomResourcesModel.CustomType02;
            Worksheet.Cells[currentIndex, 3].Value = "%";
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.CustomRate02 * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalCustomResource02Price;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType03).Count() > 0)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "върху " + estimatingModel.CustomResourcesModel.CustomType03;
            Worksheet.Cells[currentIndex, 3].Value = "%";
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.CustomRate03 * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalCustomResource03Price;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType04).Count() > 0)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "върху " + estimatingModel.CustomResourcesModel.CustomType04;
            Worksheet.Cells[currentIndex, 3].Value = "%";
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.CustomRate04 * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalCustomResource04Price;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType05).Count() > 0)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "върху " + estimatingModel.CustomResourcesModel.CustomType05;
            Worksheet.Cells[currentIndex, 3].Value = "%";
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.CustomRate05 * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalCustomResource05Price;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        if (row.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.Other).Count() > 0)
        {
            currentIndex++;
            Worksheet.Cells[currentIndex, 2].Value = "върху Други";
            Worksheet.Cells[currentIndex, 3].Value = "%";
            Worksheet.Cells[currentIndex, 4].Value = row.AdditionalValues.OtherRate * 100;
            Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalOtherPrice;
            using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
            {
                range.Style.Font.Size = 8;
            }
        }

        // The counter sits on the last surcharge line written, or on the heading if no type
        // matched; the blank lines move past it.
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Печатна допълнителните разходи.
    /// </summary>
    /// <param name="row">Работен ред.</param>
    /// <param name="Worksheet">Работен лист.</param>
    /// <param name="currentIndex">Текущо равнище.</param>
    /// <param name="customResources">Дефиниции на собствени ресурси.</param>
    private void PrintSummary(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex, CustomResourcesModel customResources)
    {
        // The summary opens with a bold heading and lists four lines beneath it: direct,
        // additional, total and profit.
        Worksheet.Cells[currentIndex, 2].Value = "Общо";
        using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Bold = true;
        }

        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = "преки";
        // Each value is read from the row's unit prices and is not recomputed here.
        Worksheet.Cells[currentIndex, 7].Value = row.UnitDirectPrice;
        using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Size = 8;
        }

        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = "допълнителни";
        Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalPrice;
        using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Size = 8;
        }

        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = "общо";
        Worksheet.Cells[currentIndex, 7].Value = row.UnitPrice;
        using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Size = 8;
        }

        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = "печалба";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        // Column 4 holds the text ProfitHelper builds from the row's profit setting and the
        // customResources passed to AddRow, not from the stored estimating model.
        Worksheet.Cells[currentIndex, 4].Value = ProfitHelper.GetDefinition(row.AdditionalValues.Profit, customResources);
        Worksheet.Cells[currentIndex, 7].Value = row.UnitProfit;
        using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Size = 8;
        }

        // Two blank lines put the final total a row apart from the profit line.
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Печатна ресурс.
    /// </summary>
    /// <param name="row">Работен ред.</param>
    /// <param name="Worksheet">Работен лист.</param>
    /// <param name="currentIndex">Текущо равнище.</param>
    private void PrintSum(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex)
    {
        // The final total, taken from UnitPriceWithProfitRate, is shaded light gray like the
        // title, so each item's block starts and ends with a gray band.
        Worksheet.Cells[currentIndex, 2].Value = "Общо";
        Worksheet.Cells[currentIndex, 7].Value = row.UnitPriceWithProfitRate;
        using (var range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
            range.Style.Font.Bold = true;
            range.Style.Fill.PatternType = XlsxFillStyle.Solid;
            range.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
        }

        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
        ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Returns the same sheet instance the export writes to, so callers see and change the content
    /// that Save writes.
    /// </summary>
    public override XlsxWorksheet GetWorksheet()
    {
        return excelWorksheet;
    }
}
