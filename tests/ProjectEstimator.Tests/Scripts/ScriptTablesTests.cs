/*
 * Runs scripts against table sets built from a sample estimate or schedule and checks what comes
 * out of a run: UI items, change requests, added rows, files and workbooks. Run parses the script
 * first and fails the test on any parse diagnostic, so a broken script shows up as a parse failure
 * and not as a runtime error. The interpreter does not apply change requests itself:
 * EstimateChangeWriter.Plan checks them against the model and Apply writes them, while added rows
 * go through EstimateTransferWriter.Insert. The file tests write into a fresh folder under the
 * temp path that TempFolder creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PECore;
using PEModel;
using ProjectEstimator.Tests.PEModel;
using QualeTo;
using SysaRio;
using SysaRioTables;
using SysaRioView;
using Xunit;

namespace ProjectEstimator.Tests.Scripts
{
    // ResourceQuantityToMinutesHelper keeps the last dimension in process-wide fields, and saving
    // or opening an estimate goes through it: these tests run alone.
    [Collection("ProcessWideState")]
    public class ScriptTablesTests
    {
        /// <summary>
        /// The button goes in as PressedButton. A null button runs the script with nothing pressed,
        /// so АКО БУТОН blocks stay idle.
        /// </summary>
        private static ScriptRunResult Run(string text, IScriptTables tables, string button = null)
        {
            ScriptProgram program = ScriptParser.Parse(text);
            Assert.False(program.HasErrors, string.Join("\n", program.Diagnostics));
            return ScriptInterpreter.Run(program, new ScriptEnvironment { Tables = tables, PressedButton = button });
        }

        private static string TempFolder()
        {
            // The Guid suffix gives each call its own folder, so repeated runs never see each
            // other's files.
            string folder = Path.Combine(Path.GetTempPath(), "pe-scripts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string WriteEstimate(string folder, EstimatingModel model)
        {
            // ScriptFileReader accepts the .pe7 extension as an estimate, and it reads this file
            // name back as ПРОЕКТ.ФАЙЛ.
            string path = Path.Combine(folder, "Обект.pe7");
            XMLSerializingService.SerializeObject<EstimatingModel>(model, path);
            return path;
        }

        [Fact]
        public void EstimateTablesGoToTheScriptBySection()
        {
            // Create hands back the group and the analysed row inside it, and the script reaches
            // that row through ИЗБРАНО.
            EstimatingModel model = SampleEstimate.Create(out CloneModel group, out RowModel analysed);
            ScriptTableSet tables = ScriptTablesBuilder.Build(new ScriptTablesRequest
            {
                Section = ScriptSection.Estimate, Estimate = model, SelectedRows = new List<RowBase> { analysed }
            });

            // ПОКАЗАТЕЛ lines become UiMetric children and ПИШИ becomes a UiText, in script order,
            // which is why the asserts index Children 0, 1 and 2.
            ScriptRunResult result = Run("ПОКАЗАТЕЛ „Общо“; СУМА СТОЙНОСТ ОТ РЕДОВЕ; „лв“\n"
                + "ПОКАЗАТЕЛ „Материали“; СУМА СТОЙНОСТ ОТ РЕСУРСИ КЪДЕТО ВИД = „материал“; „лв“\n"
                + "ПИШИ ПРОЕКТ.СЕКЦИЯ + „ “ + ИЗБРАНО[1].ГРУПА", tables);

            Assert.Null(result.Error);
            // The СУМА СТОЙНОСТ ОТ РЕДОВЕ metric matches TotalPriceWithProfitWithoutAddons, while
            // the file reader below exposes TotalPriceWithProfit as ПРОЕКТ.СТОЙНОСТ.
            Assert.Equal(model.TotalPriceWithProfitWithoutAddons, ((UiMetric)result.Root.Children[0]).Number.Value, 6);
            // Quantity 2 × norm 1 × K 1.5 × price 4.
            Assert.Equal(12, ((UiMetric)result.Root.Children[1]).Number.Value, 6);
            // ИЗБРАНО[1] is the first and only selected row, so indexing starts at 1. Its ГРУПА is
            // the name of the group holding it, and ПРОЕКТ.СЕКЦИЯ reads "сметка" in the estimate
            // section.
            Assert.Equal("сметка " + group.RowName, ((UiText)result.Root.Children[2]).Text);

            // A schedule script of a standalone schedule gets its tables, not the estimate's selection.
            ScriptTableSet schedule = ScriptTablesBuilder.Build(new ScriptTablesRequest { Section = ScriptSection.Schedule, StandaloneSchedule = SchedulingFactory.Create() });
            Assert.True(schedule.TryGetTable("ЗАДАЧИ", out _, out _));
            // Schedule tables expose ЗАДАЧИ, leave out РЕДОВЕ and switch СЕКЦИЯ to "график".
            Assert.False(schedule.TryGetTable("РЕДОВЕ", out _, out _));
            Assert.Equal("график", schedule.Project.Get("СЕКЦИЯ"));
        }

        [Fact]
        public void FileReaderReadsAnEstimateAndRefusesTheProgramsFiles()
        {
            string folder = TempFolder();
            EstimatingModel model = SampleEstimate.Create(out _, out _);
            string path = WriteEstimate(folder, model);

            // Read returns one record holding the estimate's tables and a ПРОЕКТ record.
            ScriptRecord record = new ScriptFileReader().Read(path, CancellationToken.None);

            ScriptList rows = Assert.IsType<ScriptList>(record.Get("РЕДОВЕ"));
            Assert.Equal(3, rows.Items.Count);
            Assert.Equal(model.TotalPriceWithProfit, (double)((ScriptRecord)record.Get("ПРОЕКТ")).Get("СТОЙНОСТ"), 6);
            // ФАЙЛ holds the bare file name, without the folder.
            Assert.Equal("Обект.pe7", ((ScriptRecord)record.Get("ПРОЕКТ")).Get("ФАЙЛ"));

            // Each of the three refusals throws ScriptFileException: a .cdb file whatever its
            // content, a .pe7 name inside the program's own base directory, and a .pe7 whose XML
            // does not parse.
            File.WriteAllText(Path.Combine(folder, "база.cdb"), "x");
            Assert.Throws<ScriptFileException>(() => new ScriptFileReader().Read(Path.Combine(folder, "база.cdb"), CancellationToken.None));
            Assert.Throws<ScriptFileException>(() => new ScriptFileReader().Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "a.pe7"), CancellationToken.None));
            File.WriteAllText(Path.Combine(folder, "повреден.pe7"), "<не е сметка");
            Assert.Throws<ScriptFileException>(() => new ScriptFileReader().Read(Path.Combine(folder, "повреден.pe7"), CancellationToken.None));
        }

        [Fact]
        public void ScriptRequestsChangeAndAddRowsInTheEstimate()
        {
            EstimatingModel model = SampleEstimate.Create(out _, out RowModel analysed);
            IScriptTables tables = ScriptTablesBuilder.Build(new ScriptTablesRequest { Section = ScriptSection.Estimate, Estimate = model });
            const string script = "СКРИПТ „Цени“\nПРАВА ЗАПИС В СМЕТКА\nАКО БУТОН „Приложи“\n"
                + "  ЗА ВСЕКИ р В РЕСУРСИ\n    АКО р.ВИД = „материал“\n      ПРОМЕНИ р.ЦЕНА = р.ЦЕНА * 2\n    КРАЙ\n  КРАЙ\n"
                + "  ПРОМЕНИ РЕДОВЕ[1].КОЛИЧЕСТВО = 5\n  ДОБАВИ РЕД В СМЕТКА „9“; „Бетон“; „куб.м“; 3\nКРАЙ";
            // The button key is "п:Button:" plus the caption. With that key the АКО БУТОН block
            // runs, and its ПРОМЕНИ and ДОБАВИ statements collect into EstimateChanges and
            // AddedRows.
            ScriptRunResult result = Run(script, tables, "п:Button:Приложи");
            Assert.Null(result.Error);

            // Plan counts the requests it cannot carry out as problems. Apply returns how many
            // changes it wrote: here the material price doubled from 4 to 8 and the first row's
            // quantity set to 5.
            EstimateChangePlan plan = EstimateChangeWriter.Plan(model, result.EstimateChanges);
            Assert.Equal(0, plan.ProblemCount);
            Assert.Equal(2, EstimateChangeWriter.Apply(model, plan));
            Assert.Equal(8, analysed.RowAnalisys.Resources.Single(x => x.ResourceType == ResourceType.Material).UnitPrice);
            Assert.Equal(5, analysed.Quantity);
            // A request for a resource no longer in the estimate is refused, not written.
            analysed.RowAnalisys.Resources.Clear();
            // Only the price request fails, because the quantity request still finds its row, so
            // the count is 1.
            Assert.Equal(1, EstimateChangeWriter.Plan(model, result.EstimateChanges).ProblemCount);

            int before = model.Rows.Count;
            // With no row selected, the new row is expected at the end of Rows, which the next
            // asserts read through Last().
            model.SelectedRow = null;
            // FromScript wraps the script name and the AddedRows, and Insert returns the number of
            // rows it added.
            Assert.Equal(1, EstimateTransferWriter.Insert(model, new[] { EstimateTransfer.FromScript("Цени", null, result.AddedRows) }));
            RowBase added = model.Rows.Last();
            Assert.Equal(before + 1, model.Rows.Count);
            Assert.Equal("Бетон", added.RowName);
            Assert.Equal(3, added.Quantity);
        }

        [Fact]
        public void TwoRequestsOnOneResourceCountItOnceAndCombineInTheTotals()
        {
            EstimatingModel model = SampleEstimate.Create(out _, out _);
            IScriptTables tables = ScriptTablesBuilder.Build(new ScriptTablesRequest { Section = ScriptSection.Estimate, Estimate = model });
            const string script = "СКРИПТ „Цени“\nПРАВА ЗАПИС В СМЕТКА\nАКО БУТОН „Приложи“\n"
                + "  ЗА ВСЕКИ р В РЕСУРСИ\n    АКО р.ВИД = „материал“\n      ПРОМЕНИ р.ЦЕНА = 6\n      ПРОМЕНИ р.К = 2\n    КРАЙ\n  КРАЙ\nКРАЙ";
            ScriptRunResult result = Run(script, tables, "п:Button:Приложи");
            Assert.Null(result.Error);

            // The price and K requests on the same material are planned together, so DirectAfter
            // uses both new values at once.
            EstimateChangePlan plan = EstimateChangeWriter.Plan(model, result.EstimateChanges);
            // Quantity 2 × norm 1 × K 1.5 × price 4 before, quantity 2 × norm 1 × K 2 × price 6 after.
            Assert.Equal(12, plan.DirectBefore, 6);
            Assert.Equal(24, plan.DirectAfter, 6);
        }

        [Fact]
        public void ConverterWritesTheExcelAndKeepsTheOldTargetAsBackup()
        {
            string folder = TempFolder();
            string source = WriteEstimate(folder, SampleEstimate.Create(out _, out _));
            string target = Path.Combine(folder, "Обект.xlsx");
            File.WriteAllText(target, "старо");
            // The third argument names two sheets, which gives the workbook its two worksheets.
            // error stays null for a valid request.
            FileConversionRequest request = FileConversions.Create(source, target, "КСС; КС", out string error);
            Assert.Null(error);

            // The existing target's text survives under the .bak path before the new workbook
            // takes its place.
            FileConversionOutcome outcome = new FileConverter().Convert(request, CancellationToken.None);

            Assert.Equal(target + ".bak", outcome.BackupPath);
            Assert.Equal("старо", File.ReadAllText(outcome.BackupPath));
            using (var package = new XlsxPackage(new MemoryStream(File.ReadAllBytes(target))))
                Assert.Equal(2, package.Workbook.Worksheets.Count());
            // A second run keeps the first backup and numbers the next one.
            Assert.Equal(target + ".2.bak", new FileConverter().Convert(request, CancellationToken.None).BackupPath);
        }

        [Fact]
        public void WorkbookWriterWritesTheBookAScriptBuilt()
        {
            // 12,5 uses a decimal comma and reaches the sheet as 12.5. The list fills A1 and B1
            // across the row, and ОФОРМИ sets a thin border and bold over A1:C1. ИЗНЕСИ runs only
            // under the pressed Excel button, which gives the single export.
            ScriptRunResult result = Run("к = КНИГА()\nл = ЛИСТ(к; „КСС“)\nЗАПИШИ(л; „A1“; [„Площ“; 12,5])\nЗАПИШИ(л; „C1“; „=B1*2“)\n"
                + "ОФОРМИ(л; „A1:C1“; {рамка: „тънка“; дебел: ИСТИНА})\nАКО БУТОН „Excel“\n  ИЗНЕСИ к В EXCEL „КСС“\nКРАЙ",
                new ScriptTableSet(), "п:Button:Excel");
            Assert.Null(result.Error);

            // The title goes in with surrounding spaces and comes back trimmed as the package's
            // Title.
            byte[] bytes = ScriptWorkbookWriter.ToBytes(Assert.Single(result.Exports).Workbook, " Справка ");

            using (var package = new XlsxPackage(new MemoryStream(bytes)))
            {
                XlsxWorksheet sheet = package.Workbook.Worksheets.Single();
                Assert.Equal("КСС", sheet.Name);
                Assert.Equal("Площ", sheet.Cells["A1"].Value);
                Assert.Equal(12.5, Convert.ToDouble(sheet.Cells["B1"].Value));
                // TrimStart lets the check pass whether or not the stored formula keeps its
                // leading "=".
                Assert.Equal("B1*2", sheet.Cells["C1"].Formula.TrimStart('='));
                // B1 lies inside A1:C1, so it carries the thin border too.
                Assert.Equal(XlsxBorderStyle.Thin, sheet.Cells["B1"].Style.Border.Top.Style);
                Assert.True(sheet.Cells["A1"].Style.Font.Bold);
                Assert.Equal("Справка", package.Workbook.Properties.Title);
            }
        }
    }
}
