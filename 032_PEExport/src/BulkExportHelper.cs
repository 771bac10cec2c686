/*
 * Builds multi-sheet workbooks and saves them to a file path. ExportExcelModels fills each given
 * export model, either from the whole estimate or from the selected group, and copies its
 * worksheet into one package. ExportActingModels adds one sheet per act, an optional overview
 * sheet and, for each requested resource type, one report sheet per act that has entries. Sheet
 * names are deduplicated against those already in the package, and the package is saved once after
 * all sheets are added. Run opens the resulting file.
 */
using PECore;
using PEModel;
using QualeTo;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace PEExport
{
    public static class BulkExportHelper
    {
        public static void ExportExcelModels(string exportFilePath, EstimatingModel estimatingModel, PECore.SelectionType selectionType, params ExcelExportModelBase[] excelExportModels)
        {
            // A null or empty model list, or any null entry, ends the method silently without
            // creating a file.
            if (excelExportModels == null || excelExportModels.Count() == 0)
            {
                return;
            }

            if (excelExportModels.Where(em => em == null).Count() > 0)
            {
                return;
            }

            var excelPackage = new XlsxPackage();
            var fileInfo = new System.IO.FileInfo(exportFilePath);

            foreach (var excelModel in excelExportModels)
            {
                // For a selection type other than All or Selected, no builder runs, but the
                // model's worksheet is still added below.
                switch (selectionType)
                {
                    case PECore.SelectionType.All:

                        var exportEstimatingByRows = new ExportEstimatingByRowsBuilder(estimatingModel, excelModel);
                        exportEstimatingByRows.Build();
                        break;

                    case PECore.SelectionType.Selected:

                        // Group export starts from estimatingModel.SelectedRow instead of
                        // iterating the whole estimate.
                        var rowBaseByRowsBuilder = new RowBaseByRowsBuilder(estimatingModel, estimatingModel.SelectedRow, excelModel);
                        rowBaseByRowsBuilder.Build();
                        break;
                }

                // Apostrophes are removed from the title before it is used as the sheet name. The
                // export models passed in are not disposed here; the caller keeps ownership of
                // them.
                excelPackage.Workbook.Worksheets.Add(excelModel.Title.Replace("'", string.Empty), excelModel.GetWorksheet());
            }

            excelPackage.SaveAs(fileInfo);
            excelPackage.Dispose();
        }

        public static void ExportActingModels(string exportFilePath, EstimatingModel estimatingModel, ActingModel actingModel, ActModel[] acts, bool includeOverview, ResourceType[] resourceReports = null)
        {
            if (acts == null)
            {
                return;
            }

            // An empty act list still produces a workbook when the overview is requested; that
            // workbook then holds only the overview sheet, because the report loop iterates the
            // acts.
            if (acts.Length == 0 && includeOverview == false)
            {
                return;
            }

            var excelPackage = new XlsxPackage();
            var fileInfo = new System.IO.FileInfo(exportFilePath);

            foreach (var act in acts)
            {
                // Each act model is disposed as soon as its worksheet has been added to the
                // package.
                using (var actExcelModel = new ActExcelExportModel())
                {
                    actExcelModel.Build(estimatingModel, act);
                    excelPackage.Workbook.Worksheets.Add(UniqueWorksheetName(excelPackage, $"Акт {act.Number}"), actExcelModel.GetWorksheet());
                }
            }

            if (includeOverview)
            {
                using (var overviewExportModel = new ActingOverviewExcelExportModel())
                {
                    overviewExportModel.Build(estimatingModel, actingModel);
                    excelPackage.Workbook.Worksheets.Add(UniqueWorksheetName(excelPackage, "Обобщение"), overviewExportModel.GetWorksheet());
                }
            }

            // Sheet order is: all acts, then the overview, then reports grouped by resource type
            // and, within each type, by act.
            if (resourceReports != null)
            {
                foreach (var resourceType in resourceReports)
                {
                    foreach (var act in acts)
                    {
                        ObservableCollection<ResourceReportModel> reportModels = ActingResourceReportCalculator.BuildReport(estimatingModel, act, resourceType);

                        // An act with no resources of this type gets no report sheet.
                        if (reportModels.Count == 0)
                        {
                            continue;
                        }

                        using (var reportExcelExportModel = new ResourceReportExcelExport())
                        {
                            reportExcelExportModel.ResourceType = resourceType;
                            reportExcelExportModel.CustomResourceModel = estimatingModel.CustomResourcesModel;

                            var reportBuilder = new ResourceReportBuilder(estimatingModel, reportModels, reportExcelExportModel);
                            reportBuilder.Build();

                            excelPackage.Workbook.Worksheets.Add(UniqueWorksheetName(excelPackage, $"{GetResourceSheetName(resourceType)} — Акт {act.Number}"), reportExcelExportModel.GetWorksheet());
                        }
                    }
                }
            }

            excelPackage.SaveAs(fileInfo);
            excelPackage.Dispose();
        }

        private static string GetResourceSheetName(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Work: return "Труд";
                case ResourceType.Material: return "Материали";
                case ResourceType.Mechanization: return "Механизация";
                case ResourceType.Other: return "Услуги";
                default: return "Ресурси";
            }
        }

        /// <summary>
        /// Appends " (2)", " (3)" and so on until the name is free. For example, if "Акт 3" and
        /// "Акт 3 (2)" already exist, the result is "Акт 3 (3)".
        /// </summary>
        private static string UniqueWorksheetName(XlsxPackage excelPackage, string name)
        {
            var candidate = name;
            var counter = 2;

            while (excelPackage.Workbook.Worksheets[candidate] != null)
            {
                candidate = $"{name} ({counter++})";
            }

            return candidate;
        }

        public static void Run(string exportFilePath)
        {
            // Opens the file with its associated application through the shell, and only if the
            // file exists; nothing happens otherwise.
            if (System.IO.File.Exists(exportFilePath))
            {
                Process.Start(new ProcessStartInfo(exportFilePath) { UseShellExecute = true });
            }
        }
    }
}
