/*
 * Builds one takeoff document in memory: a one-page PDF, a calibration, and markups of length,
 * area, count, text and polyline kind. The tests check the document's measurements, its .peq round
 * trip, its rebar, timber and steel schedules, its Excel and CSV exports, and its estimate queries
 * against hand-worked figures. Each test starts from a fresh Document(), so none depends on
 * another's changes. The last two tests use the embedded steel catalog and the built-in estimate
 * templates instead of the document.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EldaDor;
using PECore.Pdf;
using QualeTo;
using Xunit;

namespace ProjectEstimator.Tests.EldaDor
{
    public class QuantitiesTests
    {
        // A 600 × 400 pt drawing; 200 pt are 5 m, so one point is 0.025 m.
        private static QuantitiesDocumentModel Document()
        {
            var pdf = new PdfDocument();
            pdf.AddPage(600, 400).Line(0, 0, 200, 0, 1, PdfColor.Black);
            var bytes = new MemoryStream();
            pdf.Save(bytes);

            var document = QuantitiesImporter.CreateEmpty();
            QuantitiesImporter.AddPdf(document, "План.pdf", bytes.ToArray());
            TakeoffEngine.CreateOrUpdateCalibration(document, 1, P(0, 0), P(200, 0), 5);

            // 200 pt is 5 m; with a height of 2.8 m the wall's area becomes 14.
            var wall = Add(document, MarkupType.Length, "Стена", P(100, 100), P(300, 100));
            wall.Height = 2.8;
            // A slab of 400 × 200 pt (50 m²) with a 40 × 40 pt opening (1 m²), 0.2 m thick.
            var slab = Add(document, MarkupType.PolygonArea, "Плоча", P(0, 0), P(400, 0), P(400, 200), P(0, 200));
            slab.Holes = new[] { new AreaHoleModel { Points = { P(100, 100), P(140, 100), P(140, 140), P(100, 140) } } }.ToList();
            slab.Height = 0.2;
            Add(document, MarkupType.Count, "Колона", P(10, 10), P(20, 10), P(30, 10));
            Add(document, MarkupType.Text, "Плоча", P(50, 50)).Text = "10N12x200";
            var beam = Add(document, MarkupType.Length, "Греда", P(0, 300), P(200, 300));
            beam.Material = MarkupMaterial.Steel;
            beam.Profile = "IPE 200";
            var bolts = Add(document, MarkupType.Count, "Болтове", P(5, 5), P(6, 6));
            bolts.Material = MarkupMaterial.Steel;
            bolts.Profile = "M16x60";
            // Two legs, 200 pt and 40 pt long.
            var joist = Add(document, MarkupType.Polyline, "Греди", P(0, 350), P(200, 350), P(200, 390));
            joist.Material = MarkupMaterial.Timber;
            joist.Width = 0.05;
            joist.Height = 0.1;
            // Measurements are filled in here, after every markup and its heights are set; the
            // assertions read them without recalculating.
            TakeoffEngine.RecalculateAll(document);
            return document;
        }

        private static PdfPointModel P(double x, double y) => new PdfPointModel(x, y);

        private static MarkupModel Add(QuantitiesDocumentModel document, MarkupType type, string subject, params PdfPointModel[] points)
        {
            var markup = TakeoffEngine.CreateMarkup(type, 1, points);
            markup.Subject = subject;
            document.Markups.Add(markup);
            return markup;
        }

        private static MarkupModel Find(QuantitiesDocumentModel document, string subject) => document.Markups.First(x => x.Subject == subject);

        [Fact]
        public void ImportedDrawingIsCalibratedAndMarkupsAreMeasured()
        {
            var document = Document();
            Assert.Equal(600, document.Pages[0].Width, 1);
            Assert.Equal(400, document.Pages[0].Height, 1);
            Assert.Equal(0.025, document.FindCalibration(1).ScaleFactor, 9);

            var wall = Find(document, "Стена").Measurement;
            Assert.Equal(5, wall.Length, 6);
            // Area is length times height, 5 × 2.8 = 14, while a length markup's quantity stays
            // its length.
            Assert.Equal(14, wall.Area, 6);
            Assert.Equal(5, wall.Quantity, 6);

            var slab = Find(document, "Плоча");
            Assert.Equal(49, slab.Measurement.Area, 6);
            // The length runs around the outer edge and the hole: 2 × (10 + 5) + 4 × 1 = 34 m. The
            // volume is 49 × 0.2 = 9.8 and the framing is 34 × 0.2 = 6.8.
            Assert.Equal(34, slab.Measurement.Length, 6);
            Assert.Equal(9.8, slab.Measurement.Volume, 6);
            Assert.Equal(6.8, slab.Measurement.Framing, 6);
            Assert.Equal(49, slab.Quantity, 6);
            Assert.Equal("m²", slab.Unit);

            var columns = Find(document, "Колона");
            Assert.Equal(3, columns.Measurement.Count);
            Assert.Equal(3, columns.Quantity);
            Assert.Equal("бр", columns.Unit);

            // A slope of 3:4 makes the wall 5/4 longer; a unit of m² makes the area its quantity.
            var sloped = Find(document, "Стена");
            sloped.Slope = MarkupSlopeModel.FromRatio(3, 4);
            sloped.Unit = "m²";
            TakeoffEngine.RecalculateMarkup(sloped, document.Markups, document.Calibrations);
            // 5 × 5/4 = 6.25 m, and 6.25 × 2.8 = 17.5 becomes the quantity.
            Assert.Equal(6.25, sloped.Measurement.Length, 6);
            Assert.Equal(17.5, sloped.Quantity, 6);
        }

        [Fact]
        public void DocumentRoundTripsThroughPeq()
        {
            var document = Document();
            EstimateEditing.InsertSection(document.Estimate, null).Rows.Add(new EstimateRowModel { Code = "1", Unit = "кв.м", Query = "ПЛОЩ ОТ „Плоча“" });
            // Saved to bytes and read back, so each assertion below checks a value that has to
            // survive the .peq format: the embedded PDF bytes, the calibration, the hole points,
            // the height, the text and the estimate's query.
            var loaded = QuantitiesSerializer.FromBytes(QuantitiesSerializer.ToBytes(document));

            Assert.Equal(document.Files[0].Content, loaded.Files[0].Content);
            Assert.Equal(0.025, loaded.FindCalibration(1).ScaleFactor, 9);
            var slab = Find(loaded, "Плоча");
            Assert.Equal(4, slab.Holes[0].Points.Count);
            Assert.Equal(49, slab.Measurement.Area, 6);
            Assert.Equal(0.2, slab.Height);
            Assert.Equal("10N12x200", loaded.Markups.First(x => x.Type == MarkupType.Text).Text);
            Assert.Equal("ПЛОЩ ОТ „Плоча“", loaded.Estimate.Sections[0].Rows[0].Query);
        }

        [Fact]
        public void RebarTimberAndSteelSchedulesHoldTheFigures()
        {
            var document = Document();
            var rebar = RebarSchedule.Build(document);
            // The text 10N12x200 on the slab gives one row of 10 bars, 20 m in all; 17.76 is 20 ×
            // 0.888, and the same weight becomes the text markup's quantity.
            Assert.Equal(10, rebar.Rows.Single().Count);
            Assert.Equal(20, rebar.Totals.Single().TotalLength, 6);
            Assert.Equal(17.76, rebar.TotalWeight, 6);
            Assert.Equal(17.76, document.Markups.First(x => x.Type == MarkupType.Text).Quantity, 6);

            // Pieces of 5 m and 1 m of a 5×10 cm section.
            var timber = TimberSchedule.Build(document, 0);
            Assert.Equal(new[] { 5d, 1d }, timber.Rows.Select(x => x.PieceLength));
            Assert.Equal("5×10", timber.Totals.Single().SectionText);
            // Two pieces of 0.05 × 0.1 m: (5 + 1) × 0.005 = 0.03.
            Assert.Equal(0.03, timber.TotalVolume, 9);

            // A minimal catalog with only the two notations the markups use, so every steel figure
            // below comes from it and not from the embedded catalog.
            var catalog = SteelCatalog.Parse("{\"schema\":\"pe-steel-catalog\",\"families\":["
                + "{\"id\":\"IPE\",\"name\":\"IPE\",\"shape\":\"I\"},{\"id\":\"ISO4014\",\"name\":\"Болтове\",\"shape\":\"FASTENER\"}],"
                + "\"profiles\":[{\"family\":\"IPE\",\"name\":\"IPE 200\",\"A\":28.5,\"G\":22.4,\"AL\":0.768,\"h\":200}],"
                + "\"fasteners\":[{\"family\":\"ISO4014\",\"name\":\"M16x60\",\"d\":16,\"l\":60,\"mass\":0.125}]}");
            var steel = SteelSchedule.Build(document, catalog);
            var profile = steel.RowsOf(SteelScheduleSection.ByProfile).Single();
            Assert.Equal("IPE 200", profile.Label);
            Assert.Equal(5, profile.Length, 6);
            // From the catalog row: 5 m × 22.4 = 112 and 5 m × 0.768 = 3.84. The two bolt points
            // at 0.125 each add 0.25, giving 112.25 in all.
            Assert.Equal(112, profile.Weight, 6);
            Assert.Equal(3.84, profile.Surface, 6);
            Assert.Equal(2, steel.RowsOf(SteelScheduleSection.Fasteners).Single().Count);
            Assert.Equal(112.25, steel.TotalWeight, 6);
            // Both notations resolved, so nothing is listed as a problem.
            Assert.Empty(steel.RowsOf(SteelScheduleSection.Problems));
        }

        [Fact]
        public void ExcelAndCsvExportsHoldTheFigures()
        {
            var document = Document();
            using (var package = new XlsxPackage(new MemoryStream(QuantitiesExcelExport.ToBytes(document))))
            {
                var markups = package.Workbook.Worksheets["Маркировки"];
                // The text markup shares the subject Плоча, so the slab's row is told apart by its
                // unit as well. The search starts at row 2.
                int slab = Enumerable.Range(2, document.Markups.Count).First(row => Equals(markups.Cells[row, 4].Value, "Плоча") && Equals(markups.Cells[row, 6].Value, "m²"));
                Assert.Equal(49d, markups.Cells[slab, 5].Value);
                Assert.Equal(9.8, markups.Cells[slab, 13].Value);
                Assert.Equal(6.8, markups.Cells[slab, 14].Value);
                Assert.Equal(17.76, package.Workbook.Worksheets["Армировка"].Cells[2, 13].Value);
                // The embedded catalog gives IPE 200 22.4 kg/m, so the 5 m beam weighs 112 kg.
                var steel = package.Workbook.Worksheets["Стомана"];
                Assert.Contains(Enumerable.Range(2, 20), row => Equals(steel.Cells[row, 3].Value, "IPE 200") && Equals(steel.Cells[row, 12].Value, 112d));
                // The first timber row is the 5 m piece: 5 × 0.005 = 0.025.
                Assert.Equal(0.025, package.Workbook.Worksheets["Дървен материал"].Cells[2, 10].Value);
            }

            // The invariant culture keeps '.' as the decimal separator, so splitting on commas
            // cannot break a number. Either line ending is accepted.
            var lines = Encoding.UTF8.GetString(QuantitiesCsvExport.ToBytes(document.Markups, document.CustomColumns, CultureInfo.InvariantCulture)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var csv = lines.Single(x => x.StartsWith("1,Площ,Плоча,", StringComparison.Ordinal)).Split(',');
            // From the fifth field on: the quantity 49, the unit, 0.2 as the slab's height, then
            // the length 34, the area 49, the volume 9.8 and the framing 6.8 measured above.
            Assert.Equal(new[] { "49", "m²", "0.2", "0", "", "", "34", "49", "9.8", "6.8" }, csv.Skip(4).Take(10));
        }

        [Fact]
        public void EstimateRowsComputeFromQueriesOverTheMarkups()
        {
            var document = Document();
            var section = EstimateEditing.InsertSection(document.Estimate, null);
            section.Rows.Add(new EstimateRowModel { Code = "1", Name = "Бетон", Unit = "куб.м", Query = "ОБЕМ ОТ „Плоча“" });
            section.Rows.Add(new EstimateRowModel { Code = "2", Name = "Армировка", Unit = "кг", Query = "СУМА ТЕГЛО ОТ АРМИРОВКА" });

            var rows = QuantityEstimateCalculator.Calculate(document).Sections.Single().Rows;
            Assert.Equal(9.8, rows[0].Quantity.Value, 6);
            // The query sums the rebar weight; the test expects 18 here, where the schedule itself
            // gives 17.76.
            Assert.Equal(18, rows[1].Quantity.Value, 6);
            // Only markups with the subject Плоча feed the volume row.
            Assert.Equal(new[] { "Плоча" }, rows[0].Markups.Select(x => x.Subject).Distinct());
        }

        [Fact]
        public void SteelWallThicknessAfterXIsNotTakenForABoltClass()
        {
            // The 5.6 after the last x is read as the tube's wall thickness and kept as written in
            // the label.
            SteelSection tube = SteelNotation.Resolve("RHS 100x50x5.6", SteelCatalog.LoadEmbedded());
            Assert.Equal("RHS 100x50x5.6", tube.Label);
            Assert.Equal(5.6, tube.Thickness, 6);
        }

        [Fact]
        public void EmbeddedCatalogAndEstimateTemplatesLoad()
        {
            var catalog = SteelCatalog.LoadEmbedded();
            Assert.Empty(catalog.Problems);
            // The embedded catalog loads with no problems and resolves three notations: two
            // profiles and one bolt, whose piece mass matches the small catalog used above.
            Assert.Equal(42.3, SteelNotation.Resolve("НЕА 200", catalog).Mass, 6);
            Assert.Equal("SHS 100x100x5", SteelNotation.Resolve("□100.100.5", catalog).Label);
            Assert.Equal(0.125, SteelNotation.Resolve("M16x60", catalog).PieceMass, 6);

            var template = EstimateTemplateText.BuiltInTemplates().Single();
            // The single built-in template holds six rows, and the query of each one parses to a
            // non-null result.
            Assert.Equal(6, template.Estimate.Sections.Sum(x => x.Rows.Count));
            Assert.All(template.Estimate.Sections.SelectMany(x => x.Rows), row => Assert.NotNull(global::SysaRio.ScriptParser.ParseEstimateQuery(row.Query, null)));
        }
    }
}
