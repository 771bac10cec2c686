/*
 * Drives ScriptParser and ScriptInterpreter over a small in-memory МАРКИРОВКИ table and checks
 * queries, UI output, buttons and write rights, workbook building, error lines and the step limit.
 * Run fails the test on any parse diagnostic. When the environment has no tables, Run fills in
 * Tables(), so every run gets a fresh table set. The evaluator test works a level below the
 * interpreter: it uses ScriptEvaluator with a row resolver, a row filter and a capture list, and
 * calls EvaluateInRow on the record from Row().
 */
using System.Collections.Generic;
using System.Linq;
using SysaRio;
using Xunit;

namespace ProjectEstimator.Tests.SysaRio
{
    public class ScriptInterpreterTests
    {
        // Плоча 10 + 5, Стена 7 (+ 100 ниска), Колона 2.
        private static ScriptTableSet Tables()
        {
            var tables = new ScriptTableSet();
            // The header lists four fields, but each source row holds only three values. The loop
            // sets КОЛИЧЕСТВО to the area, so КОЛИЧЕСТВО always equals ПЛОЩ.
            var markups = tables.AddTable("МАРКИРОВКИ", new[] { "ПРЕДМЕТ", "ПЛОЩ", "ВИСОЧИНА", "КОЛИЧЕСТВО" });
            object[][] rows =
            {
                new object[] { "Плоча", 10, 3 }, new object[] { "Плоча", 5, 3 }, new object[] { "Стена", 7, 3 },
                new object[] { "Стена", 100, 1 }, new object[] { "Колона", 2, 4 }, new object[] { "Плоча — отвори", 1, 3 }
            };
            foreach (object[] row in rows)
            {
                var fields = new Dictionary<string, object> { { "ПРЕДМЕТ", row[0] }, { "ПЛОЩ", row[1] }, { "ВИСОЧИНА", row[2] }, { "КОЛИЧЕСТВО", row[1] } };
                // Each row gets the source text "източник " plus its subject, and tables built
                // from the row report that text in Sources.
                ScriptTableSet.AddRow(markups, "МАРКИРОВКИ", fields, null, "източник " + row[0]);
            }
            return tables;
        }

        private static ScriptRunResult Run(string text, ScriptEnvironment environment = null)
        {
            ScriptProgram program = ScriptParser.Parse(text);
            Assert.False(program.HasErrors, string.Join("\n", program.Diagnostics));
            environment = environment ?? new ScriptEnvironment();
            environment.Tables = environment.Tables ?? Tables();
            return ScriptInterpreter.Run(program, environment);
        }

        [Fact]
        public void HandbookExamplesAndTemplatesParseWithoutErrors()
        {
            // Only reference entries with a non-empty Example are parsed. Each must produce no
            // diagnostics at all, while templates and examples only need to be free of errors.
            foreach (ReferenceEntry entry in LanguageReference.Entries.Where(x => x.Example.Length > 0))
                Assert.Empty(ScriptParser.Parse(entry.Example).Diagnostics);
            foreach (ScriptSample sample in ScriptTemplates.Templates.Concat(ScriptTemplates.Examples))
                Assert.False(ScriptParser.Parse(sample.Text).HasErrors, sample.FileName);
            // NewPlugin builds a script whose header carries the given name.
            Assert.Equal("Оферта", ScriptParser.Parse(ScriptTemplates.NewPlugin("Оферта", "СМЕТКА")).Header.Name);
        }

        [Fact]
        public void QueryFiltersGroupsSumsAndOrders()
        {
            // ВИСОЧИНА > 2 drops Стена 100 (height 1), and the СЪДЪРЖА test drops "Плоча —
            // отвори". Grouping then gives Плоча 10 + 5 = 15 from 2 rows, Стена 7 and Колона 2,
            // ordered by площ downward. The КАТО names become the column titles.
            ScriptRunResult result = Run("т = ВЗЕМИ ПРЕДМЕТ; СУМА ПЛОЩ КАТО площ; БРОЙ КАТО брой ОТ МАРКИРОВКИ\n"
                + "  КЪДЕТО ВИСОЧИНА > 2 И НЕ (ПРЕДМЕТ СЪДЪРЖА „отвори“) ГРУПИРАЙ ПО ПРЕДМЕТ ПОДРЕДИ ПО площ НАДОЛУ\nТАБЛИЦА т");
            Assert.Null(result.Error);
            var table = Assert.IsType<UiTable>(Assert.Single(result.Root.Children));
            Assert.Equal(new[] { "ПРЕДМЕТ", "площ", "брой" }, table.Columns);
            Assert.Equal(new[] { "Плоча|15|2", "Стена|7|1", "Колона|2|1" }, table.Rows.Select(x => string.Join("|", x.Select(ValueOps.ToText))));
        }

        [Fact]
        public void MetricAndTableGoToTheRoot()
        {
            // „Пло*“ is a wildcard that also catches "Плоча — отвори": 10 + 5 + 1 = 16, times 100
            // is 1600, shown with a space as thousands separator. Line counts from 1. ПЪРВИТЕ 2
            // keeps the first two rows, whose Sources come from AddRow.
            ScriptRunResult result = Run("ПОКАЗАТЕЛ „Площ“; ПЛОЩ ОТ „Пло*“ * 100; „кв.м“\nТАБЛИЦА ВЗЕМИ ПРЕДМЕТ ОТ МАРКИРОВКИ ПЪРВИТЕ 2");
            var metric = Assert.IsType<UiMetric>(result.Root.Children[0]);
            Assert.Equal(1600, metric.Number);
            Assert.Equal("1 600", metric.ValueText);
            Assert.Equal(1, metric.Line);
            var table = Assert.IsType<UiTable>(result.Root.Children[1]);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("източник Плоча", table.Sources[0]);
            Assert.Equal("МАРКИРОВКИ", table.SourceTable);
        }

        [Fact]
        public void ButtonAddsRowOnlyWhenPressedAndAllowed()
        {
            const string script = "СКРИПТ „Бетон“\nПРАВА ЗАПИС В СМЕТКА\nАКО БУТОН „Добави“\n  ДОБАВИ РЕД В СМЕТКА „1“; „Бетон“; „куб.м“; НЕТО „Плоча“\nКРАЙ";
            // With no button pressed, the run only shows the button widget. Its Key is what the
            // later runs pass as PressedButton.
            ScriptRunResult idle = Run(script);
            var button = Assert.IsType<UiWidget>(Assert.Single(idle.Root.Children));
            Assert.Empty(idle.AddedRows);

            ScriptRunResult pressed = Run(script, new ScriptEnvironment { PressedButton = button.Key });
            Assert.True(pressed.ButtonPressed);
            EstimateRowRequest row = Assert.Single(pressed.AddedRows);
            Assert.Equal(14, row.Quantity);
            Assert.Equal(4, row.Line);

            ScriptRunResult denied = Run(script, new ScriptEnvironment { PressedButton = button.Key, WriteDenied = true });
            Assert.Empty(denied.AddedRows);
            Assert.Equal(4, denied.Error.Line);
            Assert.Equal(4, Run(script.Replace("ПРАВА ЗАПИС В СМЕТКА", "ПРАВА ЧЕТЕНЕ"), new ScriptEnvironment { PressedButton = button.Key }).Error.Line);
        }

        [Fact]
        public void WorkbookFunctionsBuildTheExportedBook()
        {
            // ЗАПИШИ with row 2 and column „A“ writes the query result from A2 down. The five rows
            // taller than 2 land in rows 2 to 6, so LastRow is 6 and row 5 holds Колона 2. The
            // АДРЕС range runs down column C to that last row, and the formula is written per row
            // with its reference shifted, so row 4 gets B4 and ЗАКРЪГЛИ becomes ROUND.
            ScriptRunResult result = Run("к = КНИГА({шрифт: „Arial“})\nл = ЛИСТ(к; „КСС“)\nЗАПИШИ(л; „A1“; [„Предмет“; „Площ“])\n"
                + "ЗАПИШИ(л; 2; „A“; ВЗЕМИ ПРЕДМЕТ; ПЛОЩ ОТ МАРКИРОВКИ КЪДЕТО ВИСОЧИНА > 2)\n"
                + "ЗАПИШИ(л; АДРЕС(2; 3; ПОСЛЕДЕН_РЕД(л); 3); „=ЗАКРЪГЛИ(B2*2; 1)“)\n"
                + "ОФОРМИ(л; „A1:C1“; {дебел: ИСТИНА; рамка: „тънка“; обедини: ИСТИНА})\nПЕЧАТ(л; {ориентация: „албумна“; повтаряй: „1“})\n"
                + "АКО БУТОН „Excel“\n  ИЗНЕСИ к В EXCEL „КСС“\nКРАЙ", new ScriptEnvironment { PressedButton = "п:Button:Excel" });
            Assert.Null(result.Error);
            ScriptSheet sheet = Assert.Single(Assert.Single(result.Exports).Workbook.Sheets);
            Assert.Equal("Arial", sheet.Workbook.FontName);
            Assert.Equal(6, sheet.LastRow);
            Assert.Equal("Колона", sheet.GetCell(5, 1).Value);
            Assert.Equal(2.0, sheet.GetCell(5, 2).Value);
            Assert.Equal("=ROUND(B4*2; 1)", sheet.GetCell(4, 3).Formula);
            ScriptStyleOperation style = Assert.Single(sheet.Styles);
            Assert.Equal("A1:C1", style.Range.ToString());
            Assert.Equal(ScriptLine.Thin, style.Style.Borders);
            // обедини turns the styled range into a merge as well, so Merges holds that same
            // range.
            Assert.Equal(style.Range, Assert.Single(sheet.Merges));
            // албумна sets Landscape, and повтаряй „1“ becomes RepeatTop 1.
            Assert.True(sheet.Print.Landscape);
            Assert.Equal(1, sheet.Print.RepeatTop);
        }

        [Fact]
        public void RuntimeErrorIsReportedWithItsLineAndCanBeCaught()
        {
            ScriptRunResult failed = Run("x = 1\nПИШИ x\ny = x / (x - 1)");
            Assert.Equal(3, failed.Error.Line);
            Assert.Contains("деление на нула", failed.Error.Message);
            Assert.Single(failed.Root.Children);

            // МАРКИРОВКИ has no ЦЕНА field. ОПИТАЙ catches the failure and binds it to грешка,
            // ПРЕДУПРЕЖДЕНИЕ shows it as a UiMessage naming the field, and no error is left on the
            // result.
            ScriptRunResult caught = Run("ОПИТАЙ\n  x = МАРКИРОВКИ[1].ЦЕНА\nПРИ ГРЕШКА грешка\n  ПРЕДУПРЕЖДЕНИЕ грешка\nКРАЙ");
            Assert.Null(caught.Error);
            Assert.Contains("ЦЕНА", Assert.IsType<UiMessage>(Assert.Single(caught.Root.Children)).Text);
        }

        [Fact]
        public void StepLimitStopsAnEndlessLoop()
        {
            var environment = new ScriptEnvironment { Options = new ScriptRunOptions { MaxSteps = 1000 } };
            // The loop never ends by itself. The run stops with Steps at 1001, counting the step
            // that passed the limit of 1000, and the message formats the limit as "1 000".
            // WasCancelled stays false because no cancellation caused the stop.
            ScriptRunResult result = Run("x = 0\nДОКАТО ИСТИНА\n  x += 1\nКРАЙ", environment);
            Assert.Contains("1 000 стъпки", result.Error.Message);
            Assert.InRange(result.Steps, 1001, 1001);
            Assert.False(result.WasCancelled);
        }

        private sealed class Rows : IEstimateRowResolver
        {
            /// <summary>
            /// Only code "3" resolves, to 4. Any other code fails with "няма ред " plus the code,
            /// and the evaluator passes that text on as its diagnostic message.
            /// </summary>
            public bool TryResolve(string code, out double value, out string error)
            {
                value = code == "3" ? 4 : 0;
                error = code == "3" ? null : "няма ред " + code;
                return code == "3";
            }
        }

        [Fact]
        public void EvaluatorComputesQueriesWithRowReferencesFilterAndCapture()
        {
            var captured = new List<ScriptRecord>();
            // RowFilter keeps rows with ПЛОЩ below 10, and CapturedRows collects the rows a query
            // used.
            var environment = new ScriptEnvironment { Tables = Tables(), RowResolver = new Rows(), CapturedRows = captured, RowFilter = x => (double)x.Get("ПЛОЩ") < 10 };
            var evaluator = new ScriptEvaluator(environment);
            // „Плоча“ and „Стена“ match by exact name, so after the filter only Плоча 5 and Стена
            // 7 count: 5 + 7 = 12, plus РЕД 3 × 2 = 8, gives 20 from two captured rows. "Плоча —
            // отвори" passes the filter but is not matched.
            Expr query = ScriptParser.ParseEstimateQuery("ПЛОЩ ОТ „Плоча“ И „Стена“ + РЕД 3 * 2", null).Expression;
            Assert.Equal(20.0, evaluator.Evaluate(query));
            Assert.Equal(2, captured.Count);
            Expr missing = ScriptParser.ParseEstimateQuery("РЕД 7", null).Expression;
            Assert.Equal("няма ред 7", Assert.Throws<ScriptRuntimeException>(() => evaluator.Evaluate(missing)).Diagnostic.Message);
            // EvaluateInRow reads the field names from the given record, so the first row, Плоча,
            // gives 10 × 3 = 30.
            Assert.Equal(30.0, evaluator.EvaluateInRow(ScriptParser.ParseExpression("ПЛОЩ * ВИСОЧИНА", null), Row()));
        }

        [Fact]
        public void DateFormatWithLocaleTagKeepsItsDateParts()
        {
            string format;
            string error;
            // The [$-402] locale tag passes through untouched while the date parts are rewritten
            // to dd.mm.yyyy.
            Assert.True(SheetNumberFormat.TryConvert("[$-402]ДД.ММ.ГГГГ", out format, out error));
            Assert.Equal("[$-402]dd.mm.yyyy", format);
        }

        private static ScriptRecord Row()
        {
            ScriptList table;
            string reason;
            // Row builds a fresh table set on each call, so the returned record is not shared with
            // any run.
            Tables().TryGetTable("МАРКИРОВКИ", out table, out reason);
            return (ScriptRecord)table.Items[0];
        }
    }
}
