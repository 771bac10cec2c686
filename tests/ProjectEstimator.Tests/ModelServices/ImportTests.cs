/*
 * Exercises the readers of older formats on text built in each test: a whole .efo estimate, an
 * analysis and a row from legacy clipboard text, that row under a comma-decimal culture, and a
 * Building 2008a export. The .efo case also checks the totals after DeepUpdate.
 */
using System.Globalization;
using System.Linq;
using PECore;
using PEImports;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.ModelServices
{
    // The Building import keeps its column names in a static Config, which ImportFromExcelTests also sets.
    [Collection(nameof(ProcessWideState))]
    public class ImportTests
    {
        // One work resource (2 h x 5) and one material (1 x 20): 30 a unit.
        private const string Analysis = "01-01@R1^Работник^ч.ч.^2^1^5^x^trd$M1^Пясък^м3^1^1^20^x^mtr";

        [Fact]
        public void EfoFileGivesRowsAndTotals()
        {
            // Each section is enclosed in [name] and [\name] lines. The main data holds a group
            // with no unit and one row whose fourth column is the Analysis string.
            string efo = string.Join("\r\n",
                "[допълнителни]", "100|10|0|0", "[\\допълнителни]",
                "[печалба]", "x@10", "[\\печалба]",
                "[допълнителна информация]", "Обект", "Вид", "Инвеститор", "Автор", "[\\допълнителна информация]",
                "[описание]", "Описание", "[\\описание]",
                "[основни данни]",
                "Група\t\t\t\t0",
                "Изкоп\tм3\t10\t" + Analysis + "\t0:0",
                "[\\основни данни]", "");

            EstimatingModel model = new ImportContext(new PEImport()).Deserialize(efo);
            model.DeepUpdate();

            CloneModel group = Assert.IsType<CloneModel>(Assert.Single(model.Rows));
            RowModel row = Assert.IsType<RowModel>(Assert.Single(group.Items));
            Assert.Equal("01-01", row.Code);
            Assert.Equal(10, row.Quantity);
            Assert.Equal("Обект", model.InfoModel.Title);
            // Quantity 10 × 10 of work per unit gives 100 direct work, and 10 × 30 gives 300
            // direct in all.
            Assert.Equal(100, model.DirectWorkPrice);
            Assert.Equal(300, model.DirecetPrice);
            // Surcharges 100 % on work and 10 % on material, then 10 % profit.
            Assert.Equal(120, model.AdditionalPrice);
            // 300 + 120 = 420 before profit, and 10 % of it is the 42 profit.
            Assert.Equal(420, model.TotalPrice);
            Assert.Equal(42, model.Profit);
        }

        [Fact]
        public void LegacyClipboardTextBecomesAnAnalysisAndARow()
        {
            // The [anpe] prefix marks analysis text and [row] marks a row; the resources come back
            // in the order written, work first.
            AnalysisModel analysis = ("[anpe]" + Analysis).DeserializeAnalisysFromOldProjectEstimator();
            Assert.Equal(new[] { ResourceType.Work, ResourceType.Material }, analysis.Resources.Select(r => r.ResourceType));

            RowModel row = Assert.IsType<RowModel>(("[row]Изкоп\tм3\t10\t" + Analysis).DeserializeRowFromOldProjectEstimator());
            Assert.Equal("01-01", row.Code);
            Assert.Equal(2, row.RowAnalisys.Resources.Count);
        }

        [Fact]
        public void LegacyRowQuantityWithAPointIsReadUnderABulgarianCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // bg-BG writes decimals with a comma, so this checks that "2.5" in legacy text
                // still reads as two and a half.
                CultureInfo.CurrentCulture = new CultureInfo("bg-BG");
                RowModel row = Assert.IsType<RowModel>(("[row]Изкоп\tм3\t2.5\t" + Analysis).DeserializeRowFromOldProjectEstimator());
                Assert.Equal(2.5, row.Quantity);
            }
            finally
            {
                // Restoring the culture in finally keeps a failed assertion from leaving later
                // tests on this thread under bg-BG.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Building2008aExportIsAcceptedAndRead()
        {
            // The header names the columns; the second line is a position with code and quantity,
            // and the third, with no code, becomes its one material.
            string text = string.Join("\n",
                "Шифър\tном.\tвид\tиме\tмярка\tк-во\tцена",
                "01-01\t1\tо\tИзкоп\tм3\t10\t",
                "\t\tрм\tПясък\tм3\t2\t20");

            var import = new BuildingImport();
            // CanDeserialize returns messages; warnings are allowed, and only an Error message
            // would reject the text.
            Assert.DoesNotContain(import.CanDeserialize(text), m => m.ErrorType == ValidationType.Error);
            RowModel row = Assert.IsType<RowModel>(Assert.Single(new ImportContext(import).Deserialize(text).Rows));
            Assert.Equal("01-01", row.Code);
            Assert.Equal(ResourceType.Material, Assert.Single(row.RowAnalisys.Resources).ResourceType);
        }
    }
}
