/*
 * Exports a small estimate through the bulk export helper into a temporary workbook, then reopens
 * the workbook and looks for known figures on each sheet. Estimate builds the fixture: a group
 * holding one analysed row with work and material, and a top-level row with the same work
 * resource, both updated before any totals are read. Values flattens a sheet's used range so that
 * a figure can be found anywhere on it. Further tests cover the acts workbook, the resource
 * report's replace command and the clipboard text of analyses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PECore;
using PEDimesionService;
using PEExport;
using PEModel;
using PEReports;
using QualeTo;
using Xunit;

namespace ProjectEstimator.Tests.Exports
{
    public class ExportTests
    {
        /// <summary>
        /// A group holding one analysed row (work 2 h at 10, material 1 x 1.5 at 4, quantity 2) and
        /// a second top-level analysed row with a work resource of the same kind.
        /// </summary>
        private static EstimatingModel Estimate(out RowModel analysed, out RowModel other)
        {
            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
            CloneModel group = RowFactory.CreateClone();
            // The group is added first so that selecting it makes the next AddRow place the
            // analysed row inside it.
            model.EditCommands.AddGroup(group);
            analysed = AnalysedRow("Зидария", 2);
            analysed.RowAnalisys.Resources.Add(Resource(ResourceFactory.CreateMaterialResource(), 1, 1.5, 4));
            model.SelectedRow = group;
            model.EditCommands.AddRow(analysed);
            other = AnalysedRow("Мазилка", 3);
            // With no row selected, the second row goes to the top level.
            model.SelectedRow = null;
            model.EditCommands.AddRow(other);
            // DeepUpdate recomputes every total before the tests read them.
            model.DeepUpdate();
            // The group is left selected so that SelectionType.Selected exports only the group.
            model.SelectedRow = group;
            return model;
        }

        private static RowModel AnalysedRow(string name, double quantity)
        {
            RowModel row = RowFactory.CreateRow();
            row.RowName = name;
            // The work resource takes 2 h with K 1 per unit of the row.
            row.RowAnalisys.Resources.Add(Resource(ResourceFactory.CreateWorkResource(10), 2, 1));
            row.Quantity = quantity;
            return row;
        }

        private static ResourceModel Resource(ResourceModel resource, double quantity, double k, double? unitPrice = null)
        {
            resource.Quantity = quantity;
            resource.K = k;
            // With no price given, the resource keeps the price set by its factory.
            if (unitPrice != null) resource.UnitPrice = unitPrice.Value;
            return resource;
        }

        private static List<object> Values(XlsxWorksheet sheet)
        {
            // Dimension is the sheet's used range, and cells are read row by row with one-based
            // indexes.
            XlsxAddress area = sheet.Dimension;
            var values = new List<object>();
            for (int row = area.Start.Row; row <= area.End.Row; row++)
                for (int column = area.Start.Column; column <= area.End.Column; column++)
                    values.Add(sheet.Cells[row, column].Value);
            return values;
        }

        /// <summary>
        /// A new GUID for each call gives every export its own file.
        /// </summary>
        private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

        [Fact]
        public void EachExcelModelWritesTheEstimateFiguresIntoOneWorkbook()
        {
            EstimatingModel model = Estimate(out RowModel analysed, out RowModel other);
            double total = analysed.TotalPriceWithProfit.Value, unit = analysed.UnitPriceWithProfitRate.Value;
            // Quantity 2 × 2 h = 4 h of work, at 10 each giving 40.
            double workHours = 2 * 2, workCost = 2 * 2 * 10;
            // Each model is paired with figures that must appear somewhere on its sheet; workCost
            // × 0.8 = 32 is the additional value on work.
            var expected = new (ExcelExportModelBase Model, object[] Figures)[]
            {
                (new PriceTableExcelExportModel(), new object[] { unit, total }),
                (new QuantityTableExcelExportModel(), new object[] { "Зидария", analysed.Quantity.Value }),
                (new AnalysisTableExcelExportModel(), new object[] { unit, analysed.UnitAdditionalPrice }),
                (new AnalysisWithFormulasTableExcelExportModel(), new object[] { "Зидария", 10.0 }),
                (new AnalysisInShortTableExcelExportModel(), new object[] { unit, analysed.UnitDirectPrice }),
                (new AnalysisUnsortedTableExcelExportModel(), new object[] { unit, analysed.UnitProfit }),
                (new StandardWithNvrTableExcelExportModel(), new object[] { workHours }),
                (new MechanizationAndMaterialsExportModel(), new object[] { analysed.RowAnalisys.Resources[1].ResourceName }),
                (new QuantityTableWithResourcesExcelExportModel(ResourceType.Work), new object[] { workHours }),
                (new UnitPricesTableExcelExportModel(), new object[] { unit, analysed.UnitAdditionalPrice }),
                (new DirectValuesTableExcelExportModel(), new object[] { total, workCost }),
                (new AdditionalValuesTableExcelExportModel(), new object[] { total, workCost * 0.8 }),
                (new FullTableExcelExportModel(), new object[] { total, unit }),
                (new Titles1ExportModel(), new object[] { "Зидария" }),
                (new TableWithResourcesExportModel(), new object[] { workHours }),
                (new ResultsExportModel(), new object[] { model.DirecetPrice, model.TotalPriceWithProfitWithoutAddons }),
                (new AnalysisTestAutomationTableExcelExportModel(), new object[] { unit }),
                (new UnitPricesTestAutomationExcelExportModel(), new object[] { unit }),
                (new PriceTableTestAutomationExcelExportModel(), new object[] { total }),
            };
            string path = TempFile();

            // The workbook gets one sheet per model in array order, which the one-based i + 1
            // lookup below depends on.
            BulkExportHelper.ExportExcelModels(path, model, SelectionType.Selected, expected.Select(e => e.Model).ToArray());

            using (var package = new XlsxPackage(new FileInfo(path)))
            {
                Assert.Equal(expected.Length, package.Workbook.Worksheets.Count);
                for (int i = 0; i < expected.Length; i++)
                {
                    List<object> values = Values(package.Workbook.Worksheets[i + 1]);
                    foreach (object figure in expected[i].Figures)
                        Assert.True(values.Contains(figure), $"{expected[i].Model.GetType().Name}: {figure}");
                    // Only the selected group is exported, so the top-level row stays out.
                    Assert.DoesNotContain(other.TotalPriceWithProfit.Value, values);
                    Assert.DoesNotContain("Мазилка", values);
                }
                // The quantity table with work resources lists no material.
                Assert.DoesNotContain(analysed.RowAnalisys.Resources[1].ResourceName, Values(package.Workbook.Worksheets[9]));
            }

            // The same path is written again with all rows, and the top-level row's total then
            // appears.
            BulkExportHelper.ExportExcelModels(path, model, SelectionType.All, new PriceTableExcelExportModel());
            using (var package = new XlsxPackage(new FileInfo(path)))
                Assert.Contains(other.TotalPriceWithProfit.Value, Values(package.Workbook.Worksheets[1]));
        }

        [Fact]
        public void AnalysisTableHeadsACustomResourcePartWithItsDirectPrice()
        {
            EstimatingModel model = Estimate(out RowModel analysed, out RowModel other);
            model.CustomResourcesModel.CustomType01 = "Скеле";
            // The custom resource uses 2 units at 3 with K 1, so its part costs 6 per unit.
            analysed.RowAnalisys.Resources.Add(Resource(ResourceFactory.CreateCustomType01Resource(model.CustomResourcesModel), 2, 1, 3));
            model.DeepUpdate();
            string path = TempFile();

            BulkExportHelper.ExportExcelModels(path, model, SelectionType.Selected, new AnalysisTableExcelExportModel(), new AnalysisUnsortedTableExcelExportModel());

            // Without braces, this using statement covers the whole foreach below.
            using (var package = new XlsxPackage(new FileInfo(path)))
            foreach (XlsxWorksheet sheet in package.Workbook.Worksheets)
            {
                // First throws when no row has "Скеле" in column 2, which fails the test if the
                // heading is missing.
                int heading = Enumerable.Range(1, sheet.Dimension.End.Row).First(row => Equals(sheet.Cells[row, 2].Value, "Скеле"));
                // The heading row carries the part's direct price of 6 in column 7.
                Assert.Equal(6.0, sheet.Cells[heading, 7].Value);
            }
        }

        [Fact]
        public void ActsWorkbookHoldsEachActTheOverviewAndResourceReports()
        {
            EstimatingModel model = Estimate(out RowModel analysed, out RowModel other);
            ActModel first = ActingFactory.CreateAct(model.Acting, ActingCalculator.GetNextActNumber(model.Acting));
            ActRowModel row = ActingFactory.CreateRowFromEstimating(analysed);
            // Of the row's quantity of 2, 1.5 is recorded as executed in this act.
            row.CurrentQuantity = 1.5;
            first.Rows.Add(row);
            model.Acting.Acts.Add(first);
            model.DeepUpdate();
            string path = TempFile();

            BulkExportHelper.ExportActingModels(path, model, model.Acting, new[] { first }, true,
                new[] { ResourceType.Work, ResourceType.Mechanization });

            using (var package = new XlsxPackage(new FileInfo(path)))
            {
                // No mechanization was executed, so that report gets no sheet.
                Assert.Equal(new[] { "Акт 1", "Обобщение", "Труд — Акт 1" }, package.Workbook.Worksheets.Select(s => s.Name));
                List<object> act = Values(package.Workbook.Worksheets[1]);
                Assert.Contains(1.5, act);
                Assert.Contains(first.TotalValue, act);
                Assert.Contains(first.RemainingContractValue, act);
                Assert.Contains(first.TotalValue, Values(package.Workbook.Worksheets[2]));
                // 1.5 executed units x 2 h of work.
                Assert.Contains(3.0, Values(package.Workbook.Worksheets[3]));
            }
        }

        [Fact]
        public void ResourceReportSumsAResourceOverTheEstimateAndReplacesItEverywhere()
        {
            EstimatingModel model = Estimate(out RowModel analysed, out RowModel other);

            // The report gathers every work resource across the whole estimate.
            var report = new UniversalResourceReportViewModel(model, ResourceType.Work, new DimensionService());

            // The same worker in rows of quantity 2 and 3: 2 x 2 + 2 x 3 hours in two uses.
            ResourceReportModel work = Assert.Single(report.Resources);
            Assert.Equal(10, work.Quantity);
            Assert.Equal(2, work.NumberOfUses);
            // The first resource starts out selected.
            Assert.Same(work, report.SelectedResource);

            report.UnitPrice = 12;
            report.Code = "Р-1";
            Assert.True(report.ReplaceCommand.CanExecute(null));
            // Replacing writes the new price and code into the matching resource of each row.
            report.ReplaceCommand.Execute(null);

            foreach (RowModel row in new[] { analysed, other })
            {
                Assert.Equal(12, row.RowAnalisys.Resources[0].UnitPrice);
                Assert.Equal("Р-1", row.RowAnalisys.Resources[0].Code);
            }
            // 2 h at the new price of 12.
            Assert.Equal(24, analysed.RowAnalisys.DirectPriceForWork);
            // The rebuilt report still has one resource, now at the new price.
            Assert.Equal(12, Assert.Single(report.Resources).UnitPrice);
        }

        [Fact]
        public void ClipboardAnalysesListEachResourceKindAndStopAtTenRowsWhileUnlicensed()
        {
            EstimatingModel model = Estimate(out RowModel analysed, out RowModel other);

            string text = analysed.ConvertAnalysisToExcelClipboardFormat(model.CustomResourcesModel);
            // Each resource kind is a tab-separated line with its name and its amount in fixed
            // columns.
            Assert.Contains($"\tТруд\t\t{analysed.RowAnalisys.ExecutionTime}\t\t\t{analysed.RowAnalisys.DirectPriceForWork}\t", text);
            Assert.Contains($"\tМатериали\t\t\t\t\t{analysed.RowAnalisys.DirectPriceForMaterial}\t", text);

            List<RowBase> rows = Enumerable.Repeat<RowBase>(analysed, 11).ToList();
            string bulk = rows.BulkConvertAnalysisToExcelClipboardFormat(model.CustomResourcesModel);
            // Each exported analysis starts with "Основание:", so the split count minus one gives
            // ten blocks for eleven rows.
            Assert.Equal(10, bulk.Split("Основание:").Length - 1);
        }
    }
}
