/*
 * Lays out one worksheet of unit-price analyses. The constructor creates the package and the
 * sheet. SetPageSetup stores the estimate, AddHeader writes the heading and column captions, each
 * AddRow appends one item's block, AddFooter closes the sheet and Save writes the file. All
 * writers share the rowIndex field as the next free row, and AddRow passes that field by reference
 * to every helper, so each helper's currentIndex is the same variable and every spacing step moves
 * one counter. Section header rows record their positions so later rows can refer to them:
 * surcharges reference section totals, the summary adds sections, and the final total adds the
 * last two summary rows.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using PECore;
using PEModel;
using QualeTo;

namespace PEExport
{
  /// <summary>
  /// Export model for the formula variant of the analysis table. Every amount cell is a ROUND
  /// formula with MathHelper.RoundingIndex digits, so edits to quantity, coefficient, price or rate
  /// cells recalculate up to the item total.
  /// </summary>
  public class AnalysisWithFormulasTableExcelExportModel : ExcelExportModelBase
  {
    /// <summary>
    /// Owns the workbook; Save writes it and Dispose releases it.
    /// </summary>
    private XlsxPackage excelPackage;

    /// <summary>
    /// The single sheet every writer draws on. The private helpers take the sheet as a parameter
    /// but call AddEmptyLine on this field, so both must refer to this same sheet.
    /// </summary>
    private XlsxWorksheet excelWorksheet;

    public override string Title => "Анализни цени с формули";

    public override string Description =>
      "Експорт на анализни цени с формули дублира изцяло стандартният експорт на анализни цени. Разликата е, че всички произведения и суми са заместени с формули.";

    /// <summary>
    /// Next row to write, starting at 1 and only ever growing. The helpers advance it through their
    /// ref parameter and through AddEmptyLine.
    /// </summary>
    private int rowIndex = 1;

    /// <summary>
    /// Set by SetPageSetup and read by AddRow (for custom resource titles) and by AddFooter, so
    /// SetPageSetup has to run first or those calls dereference null.
    /// </summary>
    private EstimatingModel estimatingModel;

    /// <summary>
    /// Values 1 to 7 equal the column numbers A to G used by every Cells[row, col] call in this
    /// class; the type is passed to AddColumnIndexes in AddHeader.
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
    }

    /// <summary>
    /// Creates the package with one sheet named after Title, then fetches that sheet back at
    /// position 1 because it is the only one.
    /// </summary>
    public AnalysisWithFormulasTableExcelExportModel()
    {
      excelPackage = new XlsxPackage();
      excelPackage.Workbook.Worksheets.Add(Title);
      excelWorksheet = excelPackage.Workbook.Worksheets[1];
      excelWorksheet.Name = Title;
    }

    /// <summary>
    /// Keeps the model for later calls and applies margins, portrait orientation and A4 paper
    /// through the shared helper.
    /// </summary>
    internal override void SetPageSetup(EstimatingModel model)
    {
      estimatingModel = model;
      ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title, 0.39m, 0.39m, 0.75m, 0.78m, 0.78m, 0.39m, XlsxOrientation.Portrait, XlsxPaperSize.A4);
    }

    internal override void AddRow(RowBase row, CustomResourcesModel customResources)
    {
      // Rows that are not RowModel, or that have no analysis or no resources, are skipped without
      // writing anything or moving rowIndex.
      if (row == null) return;

      if (!(row is RowModel)) return;

      if (row.RowAnalisys == null) return;

      if (row.RowAnalisys.Resources == null) return;

      if (row.RowAnalisys.Resources.Count == 0) return;

      PrintTitle(row, excelWorksheet, ref rowIndex);
      if (row.ExportNotes)
      {
        ExportNotes(row, excelWorksheet, ref rowIndex);
      }

      // Each index will hold its section's header row, the row whose column G carries the section
      // SUM; -1 marks an absent type, and PrintAdditionalPrices counts a section only when its
      // index is above zero.
      var workIndex = -1;
      var materialIndex = -1;
      var mechanizationIndex = -1;
      var customType01Index = -1;
      var customType02Index = -1;
      var customType03Index = -1;
      var customType04Index = -1;
      var customType05Index = -1;
      var otherIndex = -1;

      // Sections always come in this fixed order. Each index is captured before PrintPart moves
      // the counter, so it points at that section's header row.
      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Work) > 0)
      {
        workIndex = rowIndex;
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Work);
      }

      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Material) > 0)
      {
        materialIndex = rowIndex;
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Material);
      }

      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Mechanization) > 0)
      {
        mechanizationIndex = rowIndex;
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Mechanization);
      }

      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType01) > 0)
      {
        customType01Index = rowIndex;
        // Custom types take their section title from the estimate's custom-resource names, which
        // is one reason estimatingModel must already be set.
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType01, estimatingModel.CustomResourcesModel.CustomType01);
      }
      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType02) > 0)
      {
        customType02Index = rowIndex;
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType02, estimatingModel.CustomResourcesModel.CustomType02);
      }

      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType03) > 0)
      {
        customType03Index = rowIndex;
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType03, estimatingModel.CustomResourcesModel.CustomType03);
      }
      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType04) > 0)
      {
        customType04Index = rowIndex;
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType04, estimatingModel.CustomResourcesModel.CustomType04);
      }
      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType05) > 0)
      {
        customType05Index = rowIndex;
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType05, estimatingModel.CustomResourcesModel.CustomType05);
      }

      if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Other) > 0)
      {
        otherIndex = rowIndex;
        PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Other);
      }

      // The surcharge header lands on the current row; PrintSummary needs this position to pull
      // the total surcharge from column G.
      var additionalIndex = rowIndex;
      PrintAdditionalPrices(row, excelWorksheet, ref rowIndex, workIndex, materialIndex, mechanizationIndex, customType01Index, customType02Index, customType03Index, customType04Index, customType05Index, otherIndex);
      PrintSummary(row, excelWorksheet, customResources, ref rowIndex, workIndex, materialIndex, mechanizationIndex, customType01Index, customType02Index, customType03Index, customType04Index, customType05Index, otherIndex, additionalIndex);

      // PrintSum must follow PrintSummary directly, because its formula counts back from the
      // current row to the summary's last two rows.
      PrintSum(row, excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Writes the sheet heading and the column captions starting at rowIndex, so it belongs before
    /// the first AddRow and runs once.
    /// </summary>
    internal override void AddHeader()
    {
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

      excelWorksheet.Cells[rowIndex, 2].Style.Font.Bold = true;
      excelWorksheet.Cells[rowIndex, 2].Style.Font.Size = 18f;
      excelWorksheet.Cells[rowIndex, 2].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
      excelWorksheet.Cells[rowIndex, 2].Value = Title.ToUpper();

      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

      // Columns 3 and 5 (unit and coefficient) are left-aligned for the whole sheet.
      excelWorksheet.Column(3).Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
      excelWorksheet.Column(5).Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;

      ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 7, 1);
      ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 7, 1, 22);
      ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 7, XlsxHorizontalAlignment.Left, 1);
      ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 2, XlsxHorizontalAlignment.Center, 1);
      excelWorksheet.Cells[rowIndex, 4].Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;

      // Captions run in column order A to G, matching excelColumns.
      var excelColumnsHeaders = new object[] { "Осн.", "Описание", "м-ка", "РН", "К", "Цена", "Общо" };

      ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex, excelColumnsHeaders);
      ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));
      // Seven widths, one for each column A to G.
      ExcelStyleHelper.SetColumnsWidth(excelWorksheet, new double[] { 12, 42.57, 5, 9.14, 4.29, 7.71, 9 });

      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    internal override void AddFooter()
    {
      // Reads estimatingModel.InfoModel, so SetPageSetup must have run before this.
      ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
    }

    public override void Save(string path)
    {
      // Writes the workbook to the given path; Save must come before Dispose.
      excelPackage.SaveAs(new FileInfo(path));
    }

    public override void Dispose()
    {
      excelPackage.Dispose();
    }

    /// <summary>
    /// Writes two lines. The first holds the item name on a bold grey band across A:G. The second
    /// holds the position code, with an optional basis code, on the left and the unit of measure on
    /// the right.
    /// </summary>
    private void PrintTitle(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
    {
      excelWorksheet.Cells[currentIndex, 1].Value = row.RowName;

      using (XlsxRange range = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Bold = true;
        range.Style.Font.Size = 8;
        range.Style.Fill.PatternType = XlsxFillStyle.Solid;
        range.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
      }

      currentIndex++;

      // With PathCode "1.2" and an empty Code the text is "Позиция: 1.2"; a non-empty Code is
      // appended after ", Основание: ".
      var codeWithIndex = string.IsNullOrEmpty(row.Code) ? $"Позиция: {row.PathCode}" : $"Позиция: {row.PathCode}, Основание: {row.Code}";

      excelWorksheet.Cells[currentIndex, 1].Value = codeWithIndex;
      excelWorksheet.Cells[currentIndex, 7].Value = $"за {row.RowDimension}";

      excelWorksheet.Cells[currentIndex, 1].Style.Font.Bold = true;

      excelWorksheet.Cells[currentIndex, 7].Style.Font.Bold = true;
      excelWorksheet.Cells[currentIndex, 7].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;

      // These calls advance rowIndex, which is currentIndex itself, leaving a gap before the next
      // part.
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Writes a bold label row, then the notes merged over A:G with wrapping and top alignment; the
    /// two final increments leave one blank row, so the block takes three rows in all.
    /// </summary>
    private void ExportNotes(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
    {
      excelWorksheet.Cells[currentIndex, 1].Value = "Бележки";
      using (XlsxRange range = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Bold = true;
        range.Style.Font.Size = 8;
      }
      currentIndex++;

      excelWorksheet.Cells[currentIndex, 1].Value = row.Notes;

      using (XlsxRange range = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Size = 8;
        range.Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
        range.Style.VerticalAlignment = XlsxVerticalAlignment.Top;
        range.Style.WrapText = true;
        range.Merge = true;
      }
      currentIndex++;
      currentIndex++;
    }

    /// <summary>
    /// Writes one section: a bold header row whose G cell sums the item totals, then one row per
    /// resource of the given type, with currentIndex ending on the last resource row. partTitle is
    /// replaced for the four fixed types, while custom types keep the title the caller passes in.
    /// </summary>
    private void PrintPart(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex, ResourceType part, string partTitle = "Труд")
    {
      var resources = row.RowAnalisys.Resources.Where(r => r.ResourceType == part);
      // Returns without writing or moving the counter when the type has no resources.
      if (!resources.Any()) return;

      switch (part)
      {
        case ResourceType.Work:
          partTitle = "Труд";
          var workTotal = row.RowAnalisys.DirectPriceForWork;
          break;
        case ResourceType.Material:
          partTitle = "Материали";
          var materialTotal = row.RowAnalisys.DirectPriceForMaterial;
          break;
        case ResourceType.Mechanization:
          partTitle = "Механизация";
          var mechanizationTotal = row.RowAnalisys.DirectPriceForMechanization;
          break;
        case ResourceType.Other:
          partTitle = "Други";
          var otherTotal = row.RowAnalisys.DirectPriceForOther;
          break;
      }

      Worksheet.Cells[currentIndex, 2].Value = partTitle;
      // rowIndex is the same variable as currentIndex because AddRow passes the field by
      // reference, so the range starts right below the header. Example: a header on row 10 with 3
      // resources gives =SUM(G11:G13), and the items fill rows 11 to 13.
      Worksheet.Cells[currentIndex, 7].Formula = $"=SUM(G{rowIndex + 1}:G{rowIndex + resources.Count()})";

      using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Bold = true;
      }

      // Only the labour section also totals column D, summing its row quantities in the header.
      if (part == ResourceType.Work)
      {
        Worksheet.Cells[currentIndex, 4].Formula = $"=SUM(D{rowIndex + 1}:D{rowIndex + resources.Count()})";
        Worksheet.Cells[currentIndex, 4].Style.Numberformat.Format = "# ##0.0000";
      }

      foreach (var item in resources)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 1].Value = item.Code;
        Worksheet.Cells[currentIndex, 2].Value = item.ResourceName;
        Worksheet.Cells[currentIndex, 3].Value = item.ResourceDimension;
        Worksheet.Cells[currentIndex, 4].Value = item.Quantity;
        Worksheet.Cells[currentIndex, 5].Value = item.K;
        Worksheet.Cells[currentIndex, 6].Value = item.UnitPrice;
        // Item total is quantity times K times unit price, rounded to MathHelper.RoundingIndex
        // digits; for example D=2, E=1 and F=15.5 give 31.
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*E{currentIndex}*F{currentIndex},{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }

        Worksheet.Cells[currentIndex, 4].Style.Numberformat.Format = "# ##0.0000";
        Worksheet.Cells[currentIndex, 5].Style.Numberformat.Format = "# ##0";
      }

      // These calls use the field and rowIndex, which are the same sheet and counter as Worksheet
      // and currentIndex when called from AddRow.
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Writes the surcharge block: a header whose G cell sums the surcharge rows, then one row per
    /// present resource type, in the same order as the sections. Each row shows the type's rate as
    /// a percentage in D, pulls the section total into F by reference and puts ROUND(D*F/100) into
    /// G.
    /// </summary>
    private void PrintAdditionalPrices(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex,
      int workIndex, int materialIndex, int mechanizationInxed, int custom01Index, int custom02Index, int custom03Index, int custom04Index, int custom05Index, int otherIndex)
    {
      // count is the number of sections written, meaning the indices above zero. It has to equal
      // the number of surcharge rows below, and it does because both come from the same
      // Resources.Count test for each type.
      var count = 0;
      if (workIndex > 0)
      {
        count++;
      }
      if (materialIndex > 0)
      {
        count++;
      }
      if (mechanizationInxed > 0)
      {
        count++;
      }
      if (custom01Index > 0)
      {
        count++;
      }
      if (custom02Index > 0)
      {
        count++;
      }
      if (custom03Index > 0)
      {
        count++;
      }
      if (custom04Index > 0)
      {
        count++;
      }
      if (custom05Index > 0)
      {
        count++;
      }
      if (otherIndex > 0)
      {
        count++;
      }

      Worksheet.Cells[currentIndex, 2].Value = "Допълнителни разходи";
      // With the header on row 40 and two sections present, the sum covers G41:G42.
      Worksheet.Cells[currentIndex, 7].Formula = $"=SUM(G{currentIndex + 1}:G{currentIndex + count})";

      using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Bold = true;
      }

      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.Work) > 0)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = "върху Труд";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        // The rate is held as a fraction and shown as a percent, so 0.12 becomes 12; with a labour
        // total of 500 in G{workIndex}, column G here gives ROUND(12*500/100) = 60.
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.WorkRate * 100;
        // The base is a live reference to the labour header row, so it follows any change in the
        // labour items.
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{workIndex}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.Material) > 0)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = "върху Материали";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.MaterialRate * 100;
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{materialIndex}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.Mechanization) > 0)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = "върху Механизация";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.MechanizationRate * 100;
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{mechanizationInxed}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.CustomType01) > 0)
      {
        currentIndex++;
        // The label uses the estimate's own name for this custom type.
        Worksheet.Cells[currentIndex, 2].Value = $"върху {estimatingModel.CustomResourcesModel.CustomType01}";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.CustomRate01 * 100;
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{custom01Index}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.CustomType02) > 0)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = $"върху {estimatingModel.CustomResourcesModel.CustomType02}";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.CustomRate02 * 100;
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{custom02Index}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.CustomType03) > 0)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = $"върху {estimatingModel.CustomResourcesModel.CustomType03}";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.CustomRate03 * 100;
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{custom03Index}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.CustomType04) > 0)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = $"върху {estimatingModel.CustomResourcesModel.CustomType04}";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.CustomRate04 * 100;
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{custom04Index}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.CustomType05) > 0)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = $"върху {estimatingModel.CustomResourcesModel.CustomType05}";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.CustomRate05 * 100;
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{custom05Index}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      if (row.RowAnalisys.Resources.Count(r => r.ResourceType == ResourceType.Other) > 0)
      {
        currentIndex++;
        Worksheet.Cells[currentIndex, 2].Value = "върху Други";
        Worksheet.Cells[currentIndex, 3].Value = "%";
        Worksheet.Cells[currentIndex, 4].Value = row.RowAnalisys.AdditionalValues.OtherRate * 100;
        Worksheet.Cells[currentIndex, 6].Formula = $"=G{otherIndex}";
        Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

        using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
        {
          range.Style.Font.Size = 8;
        }
      }
      // Same spacing as the other parts; rowIndex is currentIndex here.
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Writes the summary: a bold header, then the direct, surcharge, combined and profit rows on
    /// four consecutive rows. directPriceIndex remembers the direct row so the combined and profit
    /// rows can add it to the surcharge total at additionalIndex.
    /// </summary>
    private void PrintSummary(RowBase row, XlsxWorksheet Worksheet, CustomResourcesModel customResources, ref int currentIndex,
      int workIndex, int materialIndex, int mechanizationIndex, int custom01Index, int custom02Index, int custom03Index, int custom04Index, int custom05Index, int otherIndex, int additionalIndex)
    {
      var directPriceIndex = 0;

      Worksheet.Cells[currentIndex, 2].Value = "Общо";
      using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Bold = true;
      }

      currentIndex++;

      directPriceIndex = currentIndex;
      Worksheet.Cells[currentIndex, 2].Value = "преки";
      // The formula is built from column G and the section header rows passed in; absent sections
      // reach the helper as -1.
      Worksheet.Cells[currentIndex, 7].Formula =
        ExcelFormulaHelper.GetFormulaFromIndexes("G", workIndex, materialIndex, mechanizationIndex, custom01Index, custom02Index, custom03Index, custom04Index, custom05Index, otherIndex);

      using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Size = 8;
      }

      currentIndex++;
      Worksheet.Cells[currentIndex, 2].Value = "допълнителни";
      // Mirrors the total of the surcharge header row.
      Worksheet.Cells[currentIndex, 7].Formula = $"G{additionalIndex}";
      using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Size = 8;
      }

      currentIndex++;
      Worksheet.Cells[currentIndex, 2].Value = "общо";
      Worksheet.Cells[currentIndex, 7].Formula = $"G{directPriceIndex} + G{additionalIndex}";
      using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Size = 8;
      }

      currentIndex++;
      Worksheet.Cells[currentIndex, 2].Value = "печалба";
      Worksheet.Cells[currentIndex, 3].Value = "%";
      // The profit figure in D comes from ProfitHelper, using the row's own
      // AdditionalValues.Profit and the custom resources; the G formula treats it as a percentage.
      Worksheet.Cells[currentIndex, 4].Value = ProfitHelper.GetDefinition(row.AdditionalValues.Profit, customResources);
      // The profit base is direct plus surcharge, the same sum as the row above; for example 1000
      // + 120 with 10 in D gives 112 in G.
      Worksheet.Cells[currentIndex, 6].Formula = $"G{directPriceIndex} + G{additionalIndex}";
      Worksheet.Cells[currentIndex, 7].Formula = $"=ROUND(D{currentIndex}*F{currentIndex}/100,{MathHelper.RoundingIndex})";

      using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Size = 8;
      }

      // PrintSum's offsets depend on exactly these two calls following the profit row.
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    private void PrintSum(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex)
    {
      Worksheet.Cells[currentIndex, 2].Value = "Общо";
      // currentIndex - 3 is the combined row and currentIndex - 2 the profit row, given the two
      // AddEmptyLine calls that end PrintSummary. With the profit on row 54 the total lands on row
      // 56 and reads =G53+G54.
      Worksheet.Cells[currentIndex, 7].Formula = $"=G{currentIndex - 3}+G{currentIndex - 2}";
      using (XlsxRange range = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
      {
        range.Style.Font.Bold = true;
        range.Style.Fill.PatternType = XlsxFillStyle.Solid;
        range.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
      }

      // Leaves the counter past the block so the next AddRow starts after a gap.
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
      ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
    }

    /// <summary>
    /// Hands callers the same sheet this model writes to, so they can edit it further before Save.
    /// </summary>
    public override XlsxWorksheet GetWorksheet()
    {
      return excelWorksheet;
    }
  }
}
