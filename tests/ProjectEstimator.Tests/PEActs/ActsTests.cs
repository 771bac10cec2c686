/*
 * Tests the construction-acts module end to end. It checks that the embedded form templates parse
 * and are found, and that a document survives ActsSerializer. It checks ActsRules.Check, page
 * layout with PDF export, and SketchGeometry. Site builds a document with site values and one
 * person whose role is also a signer field. ActsRules.CreateAct copies those values into the new
 * act's fields. Forms are looked up through ActForms.Find.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PEActs;
using PECore.Pdf;
using Xunit;

namespace ProjectEstimator.Tests.PEActs
{
    public class ActsTests
    {
        /// <summary>
        /// DejaVu TrueType files from the system font folder; the PDF test needs them present on
        /// disk.
        /// </summary>
        private const string Fonts = "/usr/share/fonts/truetype/dejavu/";

        /// <summary>
        /// The category is passed in different forms ("II", "II категория", "IV"), so each test
        /// sets the value its check depends on.
        /// </summary>
        private static ActsDocumentModel Site(string category)
        {
            var document = new ActsDocumentModel();
            document.SetSiteValue("Строеж", "Жилищна сграда");
            document.SetSiteValue("Категория", category);
            document.Persons.Add(new ActPersonModel { Role = "Представител на строителя", Name = "инж. Петров, управител" });
            return document;
        }

        [Fact]
        public void EveryFormTemplateParsesAndIsFound()
        {
            var assembly = typeof(ActForms).Assembly;
            // Template resources are picked out by "obr-" in the resource name. The count must
            // match ActForms.All, so no template is left out of the lookup.
            var names = assembly.GetManifestResourceNames().Where(n => n.Contains("obr-")).ToList();
            Assert.Equal(18, names.Count);
            foreach (string name in names)
            {
                var errors = new List<string>();
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(name), Encoding.UTF8))
                    ActFormParser.Parse(reader.ReadToEnd(), errors);
                // Errors are collected per template, and the failure message names the resource
                // and joins its errors.
                Assert.True(errors.Count == 0, name + ": " + string.Join("; ", errors));
            }

            Assert.Equal(18, ActForms.All.Count);
            // Find takes a label with the "обр." prefix and a leading zero and still returns the
            // form whose Id is "2а".
            ActForm form = ActForms.Find("обр. 02a");
            Assert.Equal("2а", form.Id);
            Assert.NotNull(form.Field("II/Дата"));
            Assert.NotNull(form.Sketch("II/Скица"));
            Assert.Contains(form.Lines, l => l.Kind == ActFormLineKind.Signatures && l.Signers.Any(s => s.Field == "Представител на строителя"));
        }

        [Fact]
        public void ActsDocumentRoundTripsAndNormalizesSketches()
        {
            var document = Site("II");
            ActForm form = ActForms.Find("12");
            ActModel act = ActsRules.CreateAct(document, form, "05.03.2024");
            document.Acts.Add(act);
            // Only the name column of row 0 is written. After the round trip the row shows "1" in
            // its first cell and three empty cells. The act's Title is taken from that name.
            ActsTable.SetCell(act, form, ActsTable.Columns(form).First(c => c.Header == "Наименование на СМР"), 0, "Хидроизолация на фундаменти");
            // The ellipse has a lowercase stroke with no '#', and the arc has only two points.
            // After the round trip the ellipse alone remains, with stroke "#C0392B" and points
            // "0,0 10,6".
            var sketch = new SketchModel { Key = string.Empty, Caption = "Разрез" };
            sketch.Shapes.Add(new SketchShape { Kind = SketchShapeKind.Ellipse, Stroke = "c0392b", Points = { new SketchPoint(0, 0), new SketchPoint(10, 6) } });
            sketch.Shapes.Add(new SketchShape { Kind = SketchShapeKind.Arc, Points = { new SketchPoint(0, 0), new SketchPoint(1, 1) } });
            act.Sketches.Add(sketch);

            ActsDocumentModel back = ActsSerializer.FromBytes(ActsSerializer.ToBytes(document));

            ActModel read = back.Acts.Single();
            Assert.Equal(act.Id, read.Id);
            Assert.Equal("05.03.2024", read.GetField("Дата"));
            Assert.Equal("Жилищна сграда", read.GetField("Строеж"));
            Assert.Equal("инж. Петров, управител", read.GetField("Представител на строителя"));
            Assert.Equal(new[] { "1", "Хидроизолация на фундаменти", "", "", "" }, read.GetTable(form.Tables[0].Key).Rows[0].Cells);
            Assert.Equal("Хидроизолация на фундаменти", read.Title);
            SketchShape ellipse = read.Sketches.Single().Shapes.Single();
            Assert.Equal("#C0392B", ellipse.Stroke);
            Assert.Equal("0,0 10,6", ellipse.PointsText);
        }

        [Fact]
        public void CheckFindsRepeatedNumberAndMissingMandatoryForms()
        {
            var document = Site("II категория");
            ActForm form = ActForms.Find("12");
            document.Acts.Add(ActsRules.CreateAct(document, form, "01.04.2024"));
            ActModel second = ActsRules.CreateAct(document, form, "02.04.2024");
            // Forcing number 1 repeats the first act's number. Check must report an error tied to
            // the second act's Id.
            second.Number = 1;
            document.Acts.Add(second);

            List<ActIssue> issues = ActsRules.Check(document);

            Assert.Contains(issues, i => i.IsError && i.ActId == second.Id && i.Message == "Акт обр. 12 № 1: номерът се повтаря.");
            // The list of mandatory forms for the category comes back as a notice, not an error.
            // The expected text ends in a space.
            ActIssue missing = Assert.Single(issues, i => i.Message.StartsWith("Задължителни за 2 категория"));
            Assert.False(missing.IsError);
            Assert.Contains("обр. 2/2а, 3, 4, 5, 6, 7, 10, 11, 14, 15, 16, 17 ", missing.Message);
        }

        [Fact]
        public void PdfExportDrawsActsWithTheirSketches()
        {
            PdfFont regular = PdfFont.FromFile(Fonts + "DejaVuSans.ttf", "DejaVuSans");
            PdfFont bold = PdfFont.FromFile(Fonts + "DejaVuSans-Bold.ttf", "DejaVuSans-Bold");
            var document = Site("IV");
            ActForm form = ActForms.Find("2");
            ActModel act = ActsRules.CreateAct(document, form, "10.01.2024");
            // The key matches the form's sketch field "II/Скица". The layout item's Target is that
            // key with "sketch:" in front.
            var sketch = new SketchModel { Key = "II/Скица", Scale = 100 };
            sketch.Shapes.Add(new SketchShape { Kind = SketchShapeKind.Rectangle, Hatch = SketchHatch.Diagonal, Points = { new SketchPoint(10, 10), new SketchPoint(60, 40) } });
            sketch.Shapes.Add(new SketchShape { Kind = SketchShapeKind.Dimension, Points = { new SketchPoint(10, 40), new SketchPoint(60, 40), new SketchPoint(35, 50) } });
            sketch.Shapes.Add(new SketchShape { Kind = SketchShapeKind.Arc, Dash = SketchDash.DashDot, Points = { new SketchPoint(60, 10), new SketchPoint(70, 25), new SketchPoint(60, 40) } });
            act.Sketches.Add(sketch);
            document.Acts.Add(act);

            List<ActPage> pages = ActLayout.Build(act, form, new PdfTextMeasurer(regular, bold));
            Assert.Contains(pages.SelectMany(p => p.Items), i => i.Kind == ActItemKind.Sketch && i.Sketch == sketch && i.Target == "sketch:II/Скица");

            var output = new MemoryStream();
            ActsPdfExport.Save(output, document, document.Acts, regular, bold, "Актове");
            // The bytes are read as ASCII only to find the header and the page tree. The PDF's
            // /Count must equal the number of layout pages, since the document holds this one act.
            string pdf = Encoding.ASCII.GetString(output.ToArray());
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains("/Type /Pages /Kids [", pdf);
            Assert.Contains("/Count " + pages.Count + " >>", pdf);
        }

        [Fact]
        public void SketchGeometryArcDimensionAndSnap()
        {
            // The three points all lie 5 from (5,0), so the arc is a half circle with a sweep of
            // π. Three points on one line give no circle and an invalid arc.
            SketchArc arc = SketchGeometry.ArcThrough(new SketchPoint(0, 0), new SketchPoint(5, -5), new SketchPoint(10, 0));
            Assert.True(arc.IsValid);
            Assert.Equal(5, arc.Center.X, 9);
            Assert.Equal(0, arc.Center.Y, 9);
            Assert.Equal(5, arc.Radius, 9);
            Assert.Equal(Math.PI, Math.Abs(arc.SweepAngle), 9);
            Assert.False(SketchGeometry.ArcThrough(new SketchPoint(0, 0), new SketchPoint(1, 1), new SketchPoint(2, 2)).IsValid);

            // The third point sets the offset, and the measured line moves to y = -8. A length of
            // 27.5 at scale 100 reads "2,75" with a decimal comma, and scale 0 gives no text.
            var dimension = new SketchShape { Kind = SketchShapeKind.Dimension, Points = { new SketchPoint(0, 0), new SketchPoint(27.5, 0), new SketchPoint(10, -8) } };
            SketchGeometry.DimensionLine(dimension, out SketchPoint start, out SketchPoint end);
            Assert.Equal(new SketchPoint(0, -8), start);
            Assert.Equal(new SketchPoint(27.5, -8), end);
            Assert.Equal("2,75", SketchGeometry.DimensionText(dimension, 100));
            Assert.Equal(string.Empty, SketchGeometry.DimensionText(dimension, 0));

            var sketch = new SketchModel();
            sketch.Shapes.Add(dimension);
            var line = new SketchShape { Kind = SketchShapeKind.Line, Points = { new SketchPoint(40, 40), new SketchPoint(60, 40) } };
            sketch.Shapes.Add(line);
            // (50.5,41) lies within 2 of the line and lands on (50,40) on it, with snapped true.
            // With the line excluded, (46,33) only rounds to the 5-unit grid, (45,35), and snapped
            // is false.
            Assert.Equal(new SketchPoint(50, 40), SketchGeometry.Snap(sketch, new SketchPoint(50.5, 41), 2, 5, null, out bool snapped));
            Assert.True(snapped);
            Assert.Equal(new SketchPoint(45, 35), SketchGeometry.Snap(sketch, new SketchPoint(46, 33), 2, 5, new[] { line }, out snapped));
            Assert.False(snapped);
            // A point 0.4 from the line, inside the tolerance of 1, hits the line.
            Assert.Same(line, SketchGeometry.ShapeAt(sketch, new SketchPoint(55, 40.4), 1));
        }
    }
}
