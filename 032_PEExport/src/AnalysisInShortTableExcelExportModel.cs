/*
 * Builds a single-sheet workbook of unit-price analyses, one block per estimate row, all written
 * through one shared row cursor, `rowIndex`. A caller first runs `SetPageSetup`, which stores the
 * model that `AddRow` and `AddFooter` read. It then calls `AddHeader`, then `AddRow` for each row,
 * and finally `AddFooter`, `Save` and `Dispose`. Each `AddRow` writes a title block, optional
 * notes, the resource lines grouped by type in a fixed order, three summary lines and a bold
 * total. Every helper takes the cursor by `ref` and leaves it where the next block should start.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PECore;
using PEExport;
using PEModel;
using QualeTo;

namespace PEExport
{
	public class AnalysisInShortTableExcelExportModel : ExcelExportModelBase
	{
		public override string Title
		{
			get { return "Анализни цени (съкратен формат)"; }
		}

		public override string Description
		{
			get
			{
				return "Експорт на анализни цени в съкратена формула обхваща всички ресурси. За разлика от стандартният експорт на анализи в този липсват разбивките на начисленията и са премахнати групиранията.";
			}
		}

		/// <summary>
		/// Next worksheet row to write, starting at 1. Every print method receives this field by
		/// `ref`, so `currentIndex` inside them is this same variable, and any helper call that
		/// moves the cursor is seen by both names.
		/// </summary>
		private int rowIndex = 1;

		private XlsxPackage excelPackage;
		private XlsxWorksheet excelWorksheet;

		private EstimatingModel estimatingModel;

		/// <summary>
		/// Creates the package with one sheet named after `Title`; index 1 selects that sheet, the
		/// only one added.
		/// </summary>
		public AnalysisInShortTableExcelExportModel()
			: base()
		{
			excelPackage = new XlsxPackage();
			excelPackage.Workbook.Worksheets.Add(Title);
			excelWorksheet = excelPackage.Workbook.Worksheets[1];
			excelWorksheet.Name = Title;
		}

		/// <summary>
		/// Must run before `AddRow` or `AddFooter`, because both dereference `estimatingModel`,
		/// which is only assigned here; if it is skipped, they throw on a null reference.
		/// </summary>
		internal override void SetPageSetup(EstimatingModel model)
		{
			estimatingModel = model;

			ExcelStyleHelper.SetPageSetup(excelWorksheet, estimatingModel.InfoModel, Title, 0.39m,
				0.39m, 0.75m, 0.78m, 0.78m,
				0.39m, XlsxOrientation.Landscape, XlsxPaperSize.A4);
		}

		/// <summary>
		/// Writes nothing for null rows, rows that are not `RowModel`, or rows whose analysis has
		/// no resources, so blank or group rows never leave an empty block behind.
		/// </summary>
		internal override void AddRow(RowBase row, CustomResourcesModel customResources)
		{
			if (row == null)
				return;

			if (!(row is RowModel))
				return;

			if (row.RowAnalisys == null)
				return;

			if (row.RowAnalisys.Resources == null)
				return;

			if (row.RowAnalisys.Resources.Count == 0)
				return;

			PrintTitle(row, excelWorksheet, ref rowIndex);
			if (row.ExportNotes)
			{
				ExportNotes(row, excelWorksheet, ref rowIndex);
			}

			// Parts always print in this order: material, labour, mechanisation, the five custom
			// types, then other.
			if (row.RowAnalisys.Resources.Count(item=>item.ResourceType == ResourceType.Material) > 0)
			{
				PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Material);
			}
			if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Work) > 0)
			{
				PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Work);
			}
			if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Mechanization) > 0)
			{
				PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Mechanization);
			}

			// A custom type is printed only if the estimate's own custom resource model gives it a
			// non-empty name; the `customResources` argument is used only for the profit
			// definition.
			if (!string.IsNullOrEmpty(estimatingModel.CustomResourcesModel.CustomType01))
			{
				if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType01) > 0)
				{
					PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType01);
				}
			}

			if (!string.IsNullOrEmpty(estimatingModel.CustomResourcesModel.CustomType02))
			{
				if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType02) > 0)
				{
					PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType02);
				}
			}

			if (!string.IsNullOrEmpty(estimatingModel.CustomResourcesModel.CustomType03))
			{
				if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType03) > 0)
				{
					PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType03);
				}
			}

			if (!string.IsNullOrEmpty(estimatingModel.CustomResourcesModel.CustomType04))
			{
				if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType04) > 0)
				{
					PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType04);
				}
			}

			if (!string.IsNullOrEmpty(estimatingModel.CustomResourcesModel.CustomType05))
			{
				if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.CustomType05) > 0)
				{
					PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.CustomType05);
				}
			}

			if (row.RowAnalisys.Resources.Count(item => item.ResourceType == ResourceType.Other) > 0)
			{
				PrintPart(row, excelWorksheet, ref rowIndex, ResourceType.Other);
			}

			// The summary ends with the cursor on the row where `PrintSum` writes the total.
			PrintSummary(row, excelWorksheet, ref rowIndex, customResources);
			PrintSum(row, excelWorksheet, ref rowIndex);
		}

		/// <summary>
		/// Lays out the top of the sheet: the upper-cased title in column 2, the column captions,
		/// the column index row and the column widths.
		/// </summary>
		internal override void AddHeader()
		{
			ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

			excelWorksheet.Cells[rowIndex, 2].Style.Font.Bold = true;
			excelWorksheet.Cells[rowIndex, 2].Style.Font.Size = 18;
			excelWorksheet.Cells[rowIndex, 2].Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
			excelWorksheet.Cells[rowIndex, 2].Value = Title.ToUpper();

			ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
			ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);

			// Centres whole columns 3 and 5, so every later dimension and K cell inherits the
			// alignment.
			excelWorksheet.Column(3).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
			excelWorksheet.Column(5).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

			// Styles seven cells of the caption row before `AddLine` writes it, so the current row
			// index must still point at that row.
			ExcelStyleHelper.SetBoldToRow(excelWorksheet, rowIndex, 7, 1);
			ExcelStyleHelper.SetRowColor(excelWorksheet, rowIndex, 7, 1, 22);
			ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 7, XlsxHorizontalAlignment.Center, 1);
			ExcelStyleHelper.SetAligmentToRow(excelWorksheet, rowIndex, 2, XlsxHorizontalAlignment.Left, 1);
			excelWorksheet.Cells[rowIndex, 4].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

			ExcelStyleHelper.AddLine(excelWorksheet, ref rowIndex,
				"Осн.",
				"Описание",
				"м-ка",
				"РН",
				"К",
				"Цена",
				"Общо");

			// The index row and the seven widths follow the order of `excelColumns`: code 12, name
			// 42.57, dimension 5, quantity 9.14, K 4.29, unit price 7.71, total 9.00.
			ExcelStyleHelper.AddColumnIndexes(excelWorksheet, ref rowIndex, typeof(excelColumns));
			ExcelStyleHelper.SetColumnsWidth(excelWorksheet, 12, 42.57, 5, 9.14, 4.29, 7.71, 9.00);

			ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
		}

		internal override void AddFooter()
		{
			ExcelStyleHelper.AddStandardFooter(excelWorksheet, ref rowIndex, estimatingModel.InfoModel);
		}

		/// <summary>
		/// `FileInfo` resolves `path` relative to the current directory when it is not absolute;
		/// call this before `Dispose`.
		/// </summary>
		public override void Save(string path)
		{
			excelPackage.SaveAs(new FileInfo(path));
		}

		public override void Dispose()
		{
			excelPackage.Dispose();
		}

		#region Print

		/// <summary>
		/// Writes the row name on a bold grey band across columns 1 to 7, then a bold position line
		/// with the unit in column 7.
		/// </summary>
		private void PrintTitle(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
		{
			excelWorksheet.Cells[currentIndex, 1].Value = row.RowName;
			using (var cells = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
			{
				cells.Style.Font.Bold = true;
				cells.Style.Fill.PatternType = XlsxFillStyle.Solid;
				cells.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
			}
			currentIndex++;

			// With `PathCode` "1.2" and an empty `Code` this gives "Позиция: 1.2"; with `Code` "X"
			// it gives "Позиция: 1.2, Основание: X".
			var rowCode = string.IsNullOrEmpty(row.Code) ? string.Format("Позиция: {0}", row.PathCode) :  string.Format("Позиция: {0}, Основание: {1}", row.PathCode, row.Code);
			excelWorksheet.Cells[currentIndex, 1].Value = rowCode;
			excelWorksheet.Cells[currentIndex, 7].Value = string.Format("за {0}", row.RowDimension);
			excelWorksheet.Cells[currentIndex, 1].Style.Font.Bold = true;
			excelWorksheet.Cells[currentIndex, 7].Style.Font.Bold = true;
			excelWorksheet.Cells[currentIndex, 7].Style.HorizontalAlignment = XlsxHorizontalAlignment.Right;

			// Passes the field rather than `currentIndex`; both name the same variable here,
			// because `AddRow` supplies the field.
			ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
		}

		/// <summary>
		/// The first increment leaves one row between the position line and the caption. The notes
		/// text is merged across A–G and wrapped, so long notes grow the row height instead of
		/// spilling into the next cells.
		/// </summary>
		private void ExportNotes(RowBase row, XlsxWorksheet excelWorksheet, ref int currentIndex)
		{
			currentIndex++;
			excelWorksheet.Cells[currentIndex, 1].Value = "Бележки";
			using (var cells = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
			{
				cells.Style.Font.Bold = true;
				cells.Style.Font.Size = 8f;
			}
			currentIndex++;
			excelWorksheet.Cells[currentIndex, 1].Value = row.Notes;
			using (var cells = excelWorksheet.Cells[currentIndex, 1, currentIndex, 7])
			{
				cells.Style.Font.Size = 8f;
				cells.Style.HorizontalAlignment = XlsxHorizontalAlignment.Left;
				cells.Style.VerticalAlignment = XlsxVerticalAlignment.Top;
				cells.Style.WrapText = true;
				cells.Merge = true;
			}
			currentIndex++;
		}

		/// <summary>
		/// The filtered sequence is lazy and is enumerated twice, once by `Any` and once by the
		/// loop. It reads the current resource list each time.
		/// </summary>
		private void PrintPart(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex, ResourceType part)
		{
			var resources = row.RowAnalisys.Resources.Where(r => r.ResourceType == part);
			if (resources.Any() == false)
				return;

			foreach (var resource in resources)
			{
				// Increments before writing, so each resource takes the row after the previous
				// cursor position and the cursor ends on the last resource line.
				currentIndex++;
				Worksheet.Cells[currentIndex, (int)excelColumns.Code].Value = resource.Code;
				Worksheet.Cells[currentIndex, (int)excelColumns.Name].Value = resource.ResourceName;
				Worksheet.Cells[currentIndex, (int)excelColumns.Dimension].Value = resource.ResourceDimension;
				Worksheet.Cells[currentIndex, (int)excelColumns.Quantity].Value = resource.Quantity;
				Worksheet.Cells[currentIndex, (int)excelColumns.K].Value = resource.K;
				Worksheet.Cells[currentIndex, (int)excelColumns.UnitPrice].Value = resource.UnitPrice;
				Worksheet.Cells[currentIndex, (int)excelColumns.Price].Value = resource.Price;

				// Quantity shows four decimals and K shows no decimals, with a space as the
				// thousands separator. Prices keep the cell's default format.
				Worksheet.Cells[currentIndex, (int)excelColumns.Quantity].Style.Numberformat.Format = "# ##0.0000";
				Worksheet.Cells[currentIndex, (int)excelColumns.K].Style.Numberformat.Format = "# ##0";

				using (var cells = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
				{
					cells.Style.Font.Size = 8f;
				}
			}
		}

		/// <summary>
		/// Writes direct costs, additional costs and profit on three consecutive rows, each in an
		/// 8-point font with the value in column 7.
		/// </summary>
		private void PrintSummary(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex, CustomResourcesModel customResources)
		{
			currentIndex++;
			Worksheet.Cells[currentIndex, 2].Value = "Преки разходи";
			Worksheet.Cells[currentIndex, 7].Value = row.UnitDirectPrice;
			using (var cells = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
			{
				cells.Style.Font.Size = 8f;
			}

			currentIndex++;
			Worksheet.Cells[currentIndex, 2].Value = "Допълнителни разходи";
			Worksheet.Cells[currentIndex, 7].Value = row.UnitAdditionalPrice;
			using (var cells = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
			{
				cells.Style.Font.Size = 8f;
			}

			currentIndex++;
			Worksheet.Cells[currentIndex, 2].Value = "Печалба";
			Worksheet.Cells[currentIndex, 3].Value = "%";
			// The profit row shows "%" in column 3 and, in column 4, whatever `ProfitHelper`
			// returns for the row's profit setting and the given custom resources.
			Worksheet.Cells[currentIndex, 4].Value = ProfitHelper.GetDefinition(row.AdditionalValues.Profit, customResources);
			Worksheet.Cells[currentIndex, 7].Value = row.UnitProfit;
			using (var cells = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
			{
				cells.Style.Font.Size = 8f;
			}

			// Skips one blank row, so the total stands apart from the summary lines.
			currentIndex += 2;
		}

		/// <summary>
		/// Writes the total on the current row without incrementing first, relying on
		/// `PrintSummary` having moved the cursor there.
		/// </summary>
		private void PrintSum(RowBase row, XlsxWorksheet Worksheet, ref int currentIndex)
		{
			Worksheet.Cells[currentIndex, 2].Value = "Общо";
			Worksheet.Cells[currentIndex, 7].Value = row.UnitPriceWithProfitRate;

			using (var cells = Worksheet.Cells[currentIndex, 1, currentIndex, 7])
			{
				cells.Style.Font.Bold = true;
			}

			// Two empty lines separate this item from the next item's title band.
			ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
			ExcelStyleHelper.AddEmptyLine(excelWorksheet, ref rowIndex);
		}

		#endregion
		#region Export

		/// <summary>
		/// Returns the same sheet that is written to and saved, so any change made through it
		/// appears in the saved file.
		/// </summary>
		public override XlsxWorksheet GetWorksheet()
		{
			return excelWorksheet;
		}

		#endregion
		/// <summary>
		/// One-based column numbers used for resource cells and for the header's index row; columns
		/// 1 to 7 also bound every styled range in this class.
		/// </summary>
		private enum excelColumns
		{
			Code = 1,
			Name = 2,
			Dimension = 3,
			Quantity = 4,
			K = 5,
			UnitPrice = 6,
			Price = 7,
		}
	}
}
