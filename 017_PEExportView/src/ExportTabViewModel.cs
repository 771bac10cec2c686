/*
 * Backs the export tab. Each command opens an options dialog. If the user confirms, the command
 * fills an export model from the current estimating model and saves it to the chosen path, opening
 * the file afterwards if asked. BuildModel picks how to fill the model: the whole bill, or only
 * the row in `_estimatingModel.SelectedRow`, which is read when the export runs rather than when
 * the dialog opens. RunTableExport is the shared path for the three tables that can also go to
 * PDF. The bulk commands collect the models the user ticked and pass them all to BulkExportHelper
 * in one call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PECore;
using PEExport;
using PEModel;
using PETheme;

namespace PEExportView
{
	public class ExportTabViewModel : ViewModelBase
	{
		/// <summary>
		/// The export paths read this backing field directly. Assigning EstimatingModel goes
		/// through SetProperty, but each export uses whatever this field holds at the moment the
		/// command runs.
		/// </summary>
		private EstimatingModel _estimatingModel;
		public EstimatingModel EstimatingModel
		{
			get => _estimatingModel;
			set => SetProperty(ref _estimatingModel, value);
		}

		/// <summary>
		/// Expression-bodied with a constant, so every read returns false and the value can never
		/// change at runtime.
		/// </summary>
		public bool IsRunInDebugModel => false;


		/// <summary>
		/// Every Excel command shares ExcelExportCanExecute, which always returns true, so they are
		/// always enabled. The resources-table command is the generic form, so the command
		/// parameter arrives as a nullable ResourceType. The three test-automation commands get no
		/// can-execute predicate.
		/// </summary>
		public ExportTabViewModel(EstimatingModel estimatingModel)
		{
			EstimatingModel = estimatingModel;
			GroupExportCommand = new HomeCommand(GroupExportExecute, ExcelExportCanExecute);
			ExportTableCommand = new HomeCommand(ExportTableExecute, ExcelExportCanExecute);
			ExportResourcesTableCommand = new HomeCommand(ExportResourcesTableExecute, ExcelExportCanExecute);
			ExportSMRCommand = new HomeCommand(ExportSMRExecute, ExcelExportCanExecute);
			ExportAnalysisCommand = new HomeCommand(ExportAnalysisExecute, ExcelExportCanExecute);
			ExportAnalysisWithFormulasCommand = new HomeCommand(ExportAnalysisWithFormulasExecute, ExcelExportCanExecute);
			ExportAnalysisShortFormatCommand = new HomeCommand(ExportAnalysisShortFormatExecute, ExcelExportCanExecute);
			ExportAnalysisUnsortedCommand = new HomeCommand(ExportAnalysisUnsortedExecute, ExcelExportCanExecute);
			ExportQuantityTableCommand = new HomeCommand(ExportQuantityTableExecute, ExcelExportCanExecute);
			ExportWorkCommand = new HomeCommand(ExportWorkExecute, ExcelExportCanExecute);
			ExportWorkWithMechanizationAndMaterialsCommand = new HomeCommand(ExportWorkWithMechanizationAndMaterialsExecute, ExcelExportCanExecute);
			ExportUnitPricesCommand = new HomeCommand(ExportUnitPricesExecute, ExcelExportCanExecute);
			ExportDirectPricesCommand = new HomeCommand(ExportDirectPricesExecute, ExcelExportCanExecute);
			ExportAdditonalPricesCommand = new HomeCommand(ExportAdditonalPricesExecute, ExcelExportCanExecute);
			ExportFullTableCommand = new HomeCommand(ExportFullTableExecute, ExcelExportCanExecute);
			ExportTableWithResourcesCommand = new HomeCommand<ResourceType?>(ExportTableWithResourcesExecute);
			RunAllTestAutomationsCommand = new HomeCommand(RunAllTestAutomationsExecute);
			AnalysisTestAutomationCommand = new HomeCommand(AnalysisTestAutomationExecute);
			KSSTestAutomationCommand = new HomeCommand(KSSTestAutomationExecute);
		}

		public HomeCommand GroupExportCommand { get; set; }
		/// <summary>
		/// Group export offers every single export in one checklist. The resources table appears
		/// five times: once with its default type, then once each for labour, materials,
		/// mechanization and other.
		/// </summary>
		private void GroupExportExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				// Fresh model instances are built on each click and handed to the dialog, which
				// pairs each one with a MustExport flag in Data.ExportOptions.
				var exportView = new BulkExportView("Групов експорт", "Груповият експорт служи за комбиниране на наличните експорти в един файл, като всеки един от тях отива в нов sheet.", ExportTargetType.Excel,
					new PriceTableExcelExportModel(), new QuantityTableExcelExportModel(),
					new AnalysisTableExcelExportModel(), new AnalysisWithFormulasTableExcelExportModel(), new AnalysisInShortTableExcelExportModel(), new AnalysisUnsortedTableExcelExportModel(),
					new StandardWithNvrTableExcelExportModel(), new MechanizationAndMaterialsExportModel(),
					new QuantityTableWithResourcesExcelExportModel(), new QuantityTableWithResourcesExcelExportModel(ResourceType.Work), new QuantityTableWithResourcesExcelExportModel(ResourceType.Material), new QuantityTableWithResourcesExcelExportModel(ResourceType.Mechanization), new QuantityTableWithResourcesExcelExportModel(ResourceType.Other),
					new UnitPricesTableExcelExportModel(),
					new DirectValuesTableExcelExportModel(),
					new AdditionalValuesTableExcelExportModel(),
					new FullTableExcelExportModel(), new Titles1ExportModel());
	
				exportView.ShowDialog();
				// DialogResult is a nullable bool, so `is true` treats both a cancelled (false)
				// and an unset (null) result as "do nothing".
				if (exportView.DialogResult is true)
				{
					// Where and Select keep the dialog's order, so the ticked models are passed in
					// the order they were listed. If nothing is ticked, an empty array is passed.
					// The same SelectionType applies to every model in the batch.
					BulkExportHelper.ExportExcelModels(
						exportView.Data.Path,
						_estimatingModel,
						exportView.Data.SelectionType,
						exportView.Data.ExportOptions
							.Where(eo => eo.MustExport)
							.Select(eo => eo.ExportModel)
							.ToArray());
	
					if (exportView.Data.RunAfterExport)
					{
						// Runs on the single combined path rather than on each model, because all
						// the selected exports share one output file.
						BulkExportHelper.Run(exportView.Data.Path);
					}
				}

				// Disposed only after the export and optional run have finished, so the dialog's
				// Data stays readable throughout.
				exportView.Dispose();
			});
		}

		public HomeCommand ExportTableCommand { get; set; }
		private void ExportTableExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				// The price table supplies both an Excel factory and PDF columns, so the dialog
				// offers both formats. It omits pdfShowTotal, so the PDF keeps the default
				// grand-total footer.
				RunTableExport(
					"КСС",
					"Класическа количествено-стойностна сметка. Изберете Excel или PDF (с фирмена бланка).",
					() => new PriceTableExcelExportModel(),
					PdfExportColumns.PriceTable);
			});
		}

		/// <summary>
		/// Runs a table export: shows options dialog, prompts Excel / PDF, then dispatches to the
		/// right ExportModel. PDF path uses RowTablePdfExportModel with the supplied columns +
		/// optional grand-total footer.
		/// </summary>
		private void RunTableExport(string title, string description,
			System.Func<ExportModelBase> excelFactory,
			IList<PdfColumn> pdfColumns, bool pdfShowTotal = true)
		{
			// A null column list means the table is Excel-only. This value drives both the dialog
			// (showPdfOption) and the format check below, so a Pdf selection can never reach the PDF
			// branch without columns to render.
			bool hasPdf = pdfColumns != null;
			var exportView = new ExportOptionsView(title, description, ExportTargetType.Excel, showSelectionOptions: true, showPdfOption: hasPdf);
			exportView.ShowDialog();
			// Cancelling returns before any model is created, so nothing is built or written.
			if (exportView.DialogResult != true) return;

			var data = exportView.Data;
			// Both conditions are needed: the dialog only offers PDF when hasPdf is true, and the
			// format value is ignored otherwise.
			if (hasPdf && data.SelectedFormat == ExportFormat.Pdf)
			{
				// "Само избран ред" passes the selected row as a filter; otherwise we
				// pass null to render the full сметка.
				RowBase filter = data.SelectionType == SelectionType.Selected ? _estimatingModel.SelectedRow : null;
				// The using declaration disposes the PDF model when this if-block exits, which is
				// after Save and the optional Run.
				using var pdfModel = new RowTablePdfExportModel(_estimatingModel, title, pdfColumns, pdfShowTotal, filter);
				pdfModel.Save(data.Path);
				// Run receives the same path Save just wrote, so it opens the freshly written
				// file.
				if (data.RunAfterExport) pdfModel.Run(data.Path);
				return;
			}

			// The factory is called only on the Excel branch after confirmation, so cancelling or
			// choosing PDF never creates an Excel model.
			using var excelModel = excelFactory();
			// Unlike the PDF branch, which filters by row, Excel output is shaped by BuildModel
			// according to the chosen SelectionType.
			BuildModel(excelModel, data.SelectionType);
			excelModel.Save(data.Path);
			if (data.RunAfterExport) excelModel.Run(data.Path);
		}

		public HomeCommand ExportResourcesTableCommand { get; set; }
		private void ExportResourcesTableExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Експорт с хора и механизация", "Този експорт съдържа структурата на сметката с човекочасовете, работниците, машиночасовете и машините за всяка позиция.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					// Same sequence as the other single exports: create the model, build it for
					// the chosen scope, save it, optionally open it. The using declaration
					// disposes the model when the if-block ends.
					using var exportModel = new TableWithResourcesExportModel();
					// Building has to come before Save, because the model starts empty and Save
					// writes what the builder put into it.
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportSMRCommand { get; set; }
		private void ExportSMRExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Експорт на описанията на СМР", "Този експорт съдържа само списък с описанията на СМР.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					// Titles1ExportModel is also one of the options in group export, so a change
					// here affects both entry points.
					using var exportModel = new Titles1ExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportAnalysisCommand { get; set; }
		private void ExportAnalysisExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Анализни цени", "Този експорт съдържа анализните цени в сметката, подреждайки ги по реда им на използване.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					// Analysis exports come in four variants (plain, with formulas, short, and
					// split into materials, mechanization, other and labour). They differ only in
					// the model class; the dialog flow is identical.
					using var exportModel = new AnalysisTableExcelExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportAnalysisWithFormulasCommand { get; set; }
		private void ExportAnalysisWithFormulasExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Анализни цени с формули", "Този експорт съдържа анализните цени в сметката, подреждайки ги по реда им на използване и извеждайки формули на местата с изчисления.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					using var exportModel = new AnalysisWithFormulasTableExcelExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportAnalysisShortFormatCommand { get; set; }
		private void ExportAnalysisShortFormatExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Анализни цени (съкратен формат)", "Този експорт съдържа анализните цени в сметката, подреждайки ги по реда им на използване спазвайки съкратен формат.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					using var exportModel = new AnalysisInShortTableExcelExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportAnalysisUnsortedCommand { get; set; }
		private void ExportAnalysisUnsortedExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Анализни цени (мат., мех., други и труд)", "Този експорт съдържа анализните цени в сметката, подреждайки ги по реда им на използване спазвайки съкратен формат подредени по материали, механизация, други и труд.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					using var exportModel = new AnalysisUnsortedTableExcelExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportQuantityTableCommand { get; set; }
		private void ExportQuantityTableExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				// Quantities have no meaningful money total, so the PDF is rendered without the
				// grand-total footer. The Excel model is unaffected by this flag.
				RunTableExport(
					"Количествена сметка",
					"Структурата на сметката с номер, описание, мярка и количество за всяка позиция. Изберете Excel или PDF.",
					() => new QuantityTableExcelExportModel(),
					PdfExportColumns.QuantityTable,
					pdfShowTotal: false);
			});
		}

		public HomeCommand ExportWorkCommand { get; set; }
		private void ExportWorkExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Производителност", "Този експорт съдържа структурата на сметката, като за всяка позиция са дадени освен количество и показателите Нвр, НИ, както и човеко часовете и човеко дните със суми по клонове.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					// This export and the mechanization-and-materials export use the same dialog
					// title, so the two differ only in their description text and model class.
					using var exportModel = new StandardWithNvrTableExcelExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportWorkWithMechanizationAndMaterialsCommand { get; set; }
		private void ExportWorkWithMechanizationAndMaterialsExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Производителност", "Този експорт съдържа структурата на сметката, като за всяка позиция са дадени освен количество и показателите Нвр, НИ, както и човеко часовете и човеко дните със суми по клонове. В допълнение са дадени колоните с механизация, всички материали и най - важните материали.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					using var exportModel = new MechanizationAndMaterialsExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportUnitPricesCommand { get; set; }
		private void ExportUnitPricesExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				// Unit prices keep the default grand-total footer in PDF, just like the price
				// table.
				RunTableExport(
					"Единични цени",
					"Структурата на сметката с единичната цена (с печалба) за всяка позиция. Изберете Excel или PDF.",
					() => new UnitPricesTableExcelExportModel(),
					PdfExportColumns.UnitPrices);
			});
		}

		public HomeCommand ExportDirectPricesCommand { get; set; }
		private void ExportDirectPricesExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Разбивка преки разходи", "Този експорт съдържа структурата на сметката, с единичните и крайните цени плюс разбивка на преките разходи.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					using var exportModel = new DirectValuesTableExcelExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportAdditonalPricesCommand { get; set; }
		private void ExportAdditonalPricesExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Разбивка допълнителни разходи", "Този експорт съдържа структурата на сметката, с единичните и крайните цени плюс разбивка на допълнителните разходи.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					using var exportModel = new AdditionalValuesTableExcelExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand ExportFullTableCommand { get; set; }
		private void ExportFullTableExecute()
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Пълен експорт", "Този експорт съдържа стойностите на сметката, разбити по групи: единични и общи, преки, допълнителни разходи и печалба.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					using var exportModel = new FullTableExcelExportModel();
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		public HomeCommand<ResourceType?> ExportTableWithResourcesCommand { get; set; }
		/// <summary>
		/// The parameter comes from the command binding. A null value means no particular resource
		/// type was requested.
		/// </summary>
		private void ExportTableWithResourcesExecute(ResourceType? resourceType)
		{
			TryExecute.ThisCriticalCode("Експорт", () =>
			{
				var exportView = new ExportOptionsView("Експорт на сметка с ресурси", "Този експорт съдържа структурата на сметката, като под всяка позиция, която съдържа анализ са изброени използваните ресурси в него.", ExportTargetType.Excel);
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					// Created with the parameterless constructor, the same as the default entry in
					// group export.
					using var exportModel = new QuantityTableWithResourcesExcelExportModel();
					// ResourceType is only assigned when a value was passed, so a null parameter
					// leaves the model's constructor default in place rather than overwriting it
					// with null.
					if (resourceType != null)
						exportModel.ResourceType = resourceType;
					BuildModel(exportModel, exportView.Data.SelectionType);
					exportModel.Save(exportView.Data.Path);
					if (exportView.Data.RunAfterExport)
						exportModel.Run(exportView.Data.Path);
				}
			});
		}

		/// <summary>
		/// Shared can-execute predicate that always returns true, so no Excel export is ever
		/// disabled.
		/// </summary>
		private bool ExcelExportCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Fills an empty export model from `_estimatingModel`. Whole bill builds from the entire
		/// estimate; selected row builds from `_estimatingModel.SelectedRow`. Any other
		/// SelectionType matches no case, leaving the model unbuilt, and callers still save it.
		/// </summary>
		private void BuildModel(ExportModelBase modelBase, SelectionType selectionType)
		{
			switch (selectionType)
			{
				case SelectionType.All:
					new ExportEstimatingByRowsBuilder(_estimatingModel, modelBase).Build();
					break;
				case SelectionType.Selected:
					// SelectedRow is read at build time, after the dialog closes, so the row
					// exported is the one selected when the user confirms.
					new RowBaseByRowsBuilder(_estimatingModel, _estimatingModel.SelectedRow, modelBase).Build();
					break;
			}
		}

		public HomeCommand RunAllTestAutomationsCommand { get; set; }
		/// <summary>
		/// Bulk run of the three calculation-check exports: analyses, unit prices and the price
		/// table. It goes through the same BulkExportHelper path as group export.
		/// </summary>
		private void RunAllTestAutomationsExecute()
		{
			// Uses TryExecute.ThisCode with no title instead of ThisCriticalCode("Експорт"), so
			// this wrapper differs from the one used by the regular exports.
			TryExecute.ThisCode(() =>
			{
				var exportView = new BulkExportView("Тестови автоматизации", "Тази серия от тестови автоматизации служи са съпоставка между изчислителният модел на програмата и зададен изчислителен модел, чрез формули на Excel.", ExportTargetType.Excel,
					new AnalysisTestAutomationTableExcelExportModel(),
					new UnitPricesTestAutomationExcelExportModel(),
					new PriceTableTestAutomationExcelExportModel());
	
				exportView.ShowDialog();
				if (exportView.DialogResult is true)
				{
					BulkExportHelper.ExportExcelModels(
						exportView.Data.Path,
						_estimatingModel,
						exportView.Data.SelectionType,
						exportView.Data.ExportOptions
							.Where(eo => eo.MustExport)
							.Select(eo => eo.ExportModel)
							.ToArray());
	
					if (exportView.Data.RunAfterExport)
					{
						BulkExportHelper.Run(exportView.Data.Path);
					}
				}

				exportView.Dispose();
			});
		}

		public HomeCommand AnalysisTestAutomationCommand { get; set; }
		/// <summary>
		/// Runs the analysis calculation check on its own. Unlike the other commands, its body is
		/// not wrapped in any TryExecute call.
		/// </summary>
		private void AnalysisTestAutomationExecute()
		{
			var exportView = new ExportOptionsView("Тестова автоматизаци: Анализни цени", "Тази тестова автоматизация прави повторно изчисленията на анализните цени и засича разликите с изчислителният модел ако има такива.", ExportTargetType.Excel);
			exportView.ShowDialog();
			if (exportView.DialogResult is true)
			{
				using var exportModel = new AnalysisTestAutomationTableExcelExportModel();
				BuildModel(exportModel, exportView.Data.SelectionType);
				exportModel.Save(exportView.Data.Path);
				if (exportView.Data.RunAfterExport)
					exportModel.Run(exportView.Data.Path);
			}
		}

		public HomeCommand KSSTestAutomationCommand { get; set; }
		/// <summary>
		/// Runs the price-table calculation check on its own, with the same unwrapped dialog,
		/// build, save and optional open sequence as the analysis check.
		/// </summary>
		private void KSSTestAutomationExecute()
		{
			var exportView = new ExportOptionsView("Тестова автоматизаци: КСС", "Тази тестова автоматизация прави повторно изчисленията на сметките в ксс'то и засича разликите с изчислителният модел ако има такива.", ExportTargetType.Excel);
			exportView.ShowDialog();
			if (exportView.DialogResult is true)
			{
				using var exportModel = new PriceTableTestAutomationExcelExportModel();
				BuildModel(exportModel, exportView.Data.SelectionType);
				exportModel.Save(exportView.Data.Path);
				if (exportView.Data.RunAfterExport)
					exportModel.Run(exportView.Data.Path);
			}
		}
	}
}
