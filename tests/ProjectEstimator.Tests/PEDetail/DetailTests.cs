/*
 * Tests the detail drawing code in three areas. A document built by Drawing is saved and loaded
 * through DetailSerializer. The DetailGeometry edits Trim, Extend, OffsetCopy, Fillet and Chamfer
 * are checked against hand-worked coordinates. DetailPdfExport writes the drawing to a stream.
 * Shapes are built by Shape from flat x,y pairs, and the expected results are written in the
 * PointsText form: "x,y" pairs joined by spaces.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PEActs;
using PECore.Pdf;
using PEDetail;
using Xunit;

namespace ProjectEstimator.Tests.PEDetail
{
    public class DetailTests
    {
        /// <summary>
        /// xy must hold whole pairs, because an odd count reads past the array end.
        /// </summary>
        private static DetailShape Shape(DetailShapeKind kind, params double[] xy)
        {
            var shape = new DetailShape { Kind = kind };
            for (int i = 0; i < xy.Length; i += 2) shape.Points.Add(new SketchPoint(xy[i], xy[i + 1]));
            return shape;
        }

        private static List<SketchPoint> Line(params double[] xy)
        {
            return Shape(DetailShapeKind.Polyline, xy).Points;
        }

        private static DetailDocumentModel Drawing()
        {
            // Shapes go into the first view that isn't a paper view.
            DetailDocumentModel document = DetailRules.CreateDocument();
            DetailView view = document.Views.First(v => !v.Paper);
            DetailShape wall = Shape(DetailShapeKind.Band, 0, 0, 200, 0, 200, -100);
            wall.Thickness = 25;
            wall.Material = document.Materials[0].Id;
            view.Shapes.Add(wall);
            view.Shapes.Add(DetailGeometry.StackOn(wall, document.Materials[1].Id, 50));
            view.Shapes.Add(Shape(DetailShapeKind.Dimension, 0, 0, 200, 0, 100, 40));
            view.Shapes.Add(Shape(DetailShapeKind.Arc, 0, 0, 20, -20, 40, 0));
            // This text shape has no points.
            view.Shapes.Add(Shape(DetailShapeKind.Text));
            return document;
        }

        [Fact]
        public void DetailDocumentRoundTripsThroughTheSerializer()
        {
            DetailDocumentModel document = Drawing();

            DetailDocumentModel back = DetailSerializer.FromBytes(DetailSerializer.ToBytes(document));

            DetailView view = back.Views.First(v => !v.Paper);
            Assert.Equal(document.Layers.Select(l => l.Id), back.Layers.Select(l => l.Id));
            Assert.Equal(document.Materials.Count, back.Materials.Count);
            // The pointless Text shape added by Drawing isn't among the loaded shapes, so only
            // four kinds are expected.
            Assert.Equal(new[] { DetailShapeKind.Band, DetailShapeKind.Band, DetailShapeKind.Dimension, DetailShapeKind.Arc },
                view.Shapes.Select(s => s.Kind));
            DetailShape stacked = view.Shapes[1];
            // The stacked band follows the wall path 0,0 200,0 200,-100 moved inward by the wall
            // thickness 25, giving y = -25 and x = 175.
            Assert.Equal("0,-25 175,-25 175,-100", stacked.PointsText);
            Assert.Equal(50, stacked.Thickness);
            Assert.Equal(document.Materials[1].Id, stacked.Material);
        }

        [Fact]
        public void TrimOffsetFilletAndChamferGiveTheExpectedPoints()
        {
            var walls = new List<List<SketchPoint>> { Line(10, -5, 10, 5), Line(20, -5, 20, 5) };
            // The walls cross the line at x = 10 and x = 20. The pick point (15,1) falls between
            // them, so that middle span is removed and two pieces remain.
            List<DetailShape> pieces = DetailGeometry.Trim(Shape(DetailShapeKind.Line, 0, 0, 30, 0), new SketchPoint(15, 1), walls);
            Assert.Equal(new[] { "0,0 10,0", "20,0 30,0" }, pieces.Select(p => p.PointsText));
            // At y = 10 the line misses both walls, which span y from -5 to 5, so Trim gives null.
            Assert.Null(DetailGeometry.Trim(Shape(DetailShapeKind.Line, 0, 10, 30, 10), new SketchPoint(15, 10), walls));

            DetailShape extended = Shape(DetailShapeKind.Polyline, 0, 0, 14, 0);
            // The pick (13,0) is near the end at 14, so the line runs on to the next wall ahead at
            // x = 20. The wall at x = 10 lies behind that end.
            Assert.True(DetailGeometry.Extend(extended, new SketchPoint(13, 0), walls));
            Assert.Equal("0,0 20,0", extended.PointsText);

            // The side point (3,-2) lies below the path, so it shifts 5 that way: 0,0 becomes
            // 0,-5, the corner 15,0 becomes 10,-5 and the end becomes 10,-15.
            Assert.Equal("0,-5 10,-5 10,-15", DetailGeometry.OffsetCopy(Shape(DetailShapeKind.Polyline, 0, 0, 15, 0, 15, -15), 5, new SketchPoint(3, -2)).PointsText);
            // A point outside the 10 by 6 rectangle grows it by 2 on each side.
            Assert.Equal("-2,-2 12,8", DetailGeometry.OffsetCopy(Shape(DetailShapeKind.Rectangle, 0, 0, 10, 6), 2, new SketchPoint(20, 3)).PointsText);
            // Shrinking by 3 would leave a height of 6 − 2 × 3 = 0, so no copy is made.
            Assert.Null(DetailGeometry.OffsetCopy(Shape(DetailShapeKind.Rectangle, 0, 0, 10, 6), 3, new SketchPoint(5, 3)));

            DetailShape first = Shape(DetailShapeKind.Line, 0, 0, 20, 0), second = Shape(DetailShapeKind.Line, 30, 5, 30, 30);
            // The lines' extensions meet at (30,0). Radius 5 puts the tangent points 5 back along
            // each line, at (25,0) and (30,5), so the first line is stretched to 25 and the second
            // already starts there.
            Assert.True(DetailGeometry.Fillet(first, new SketchPoint(15, 0), second, new SketchPoint(30, 20), 5, out DetailShape arc));
            Assert.Equal("0,0 25,0", first.PointsText);
            Assert.Equal("30,5 30,30", second.PointsText);
            // The arc's middle point is the centre (25,5) moved 5 toward the corner: (25 + 3.536,
            // 5 − 3.536).
            Assert.Equal("25,0 28.536,1.464 30,5", arc.PointsText);
            SketchArc round = SketchGeometry.ArcThrough(arc.Points[0], arc.Points[1], arc.Points[2]);
            Assert.Equal(5, round.Radius, 6);

            first = Shape(DetailShapeKind.Line, 0, 0, 20, 0);
            second = Shape(DetailShapeKind.Line, 30, 5, 30, 30);
            // Radius 40 would need a tangent point at x = -10, before the first line's start, so
            // the fillet fails.
            Assert.False(DetailGeometry.Fillet(first, new SketchPoint(15, 0), second, new SketchPoint(30, 20), 40, out arc));
            // Chamfer distances 4 and 6 from the corner (30,0) give the cut from (26,0) to (30,6),
            // and the second line is shortened to start where the cut ends.
            Assert.True(DetailGeometry.Chamfer(first, new SketchPoint(15, 0), second, new SketchPoint(30, 20), 4, 6, out DetailShape cut));
            Assert.Equal("26,0 30,6", cut.PointsText);
            Assert.Equal("30,6 30,30", second.PointsText);
        }

        [Fact]
        public void PdfExportDrawsTheDetailSheet()
        {
            PdfFont regular = PdfFont.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", "DejaVuSans");
            DetailDocumentModel document = Drawing();

            var output = new MemoryStream();
            // The last argument is passed as null, and only the file header and page box are
            // checked.
            DetailPdfExport.Save(output, document, regular, null);

            string pdf = Encoding.ASCII.GetString(output.ToArray());
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains("/MediaBox [0 0 1190.55 841.89]", pdf);
        }
    }
}
