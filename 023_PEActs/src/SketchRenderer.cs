/*
 * Turns a sketch model into canvas calls. Draw walks the shapes in list order, so later shapes
 * paint over earlier ones. It sends each shape by kind to a routine that builds SketchPath
 * geometry and hands it to ISketchCanvas with the shape's stroke, weight, dash and fill. Closed
 * contours are painted in a fixed order: fill first, then hatch clipped to the outline, then the
 * outline stroke on top. Text placement asks the canvas for widths before each DrawText, and
 * DashPattern turns a dash kind into on/off lengths.
 */
using System;

namespace PEActs
{
    /// <summary>Canvas the sketch is drawn on; the engine supplies ink strokes, page outlines and page text.</summary>
    public interface ISketchCanvas
    {
        /// <summary>
        /// A null stroke with a fill colour paints the path solid with no outline, which is how
        /// arrows, fills and dot hatches are drawn here; a null fill draws only the stroke.
        /// </summary>
        void DrawPath(SketchPath path, string stroke, double weight, SketchDash dash, string fill = null);
        void DrawText(string text, SketchPoint origin, double emSize, double angle, bool bold, string color);
        /// <summary>
        /// The returned width drives alignment, shelf lengths and the centring of dimension text,
        /// so it must be in the same page units as the drawing.
        /// </summary>
        double MeasureText(string text, double emSize, bool bold);
        /// <summary>
        /// Each PushClip is paired with one PopClip in DrawHatch and brackets only the hatch
        /// pattern.
        /// </summary>
        void PushClip(SketchPath path);
        void PopClip();
    }

    /// <summary>
    /// Draws a sketch onto a canvas: strokes, fills, hatches, arrows, text, dimensions, levels, leaders and point marks.
    /// </summary>
    public static class SketchRenderer
    {
        /// <summary>Hatch spacing, in page points.</summary>
        private const double HatchStep = 2.0;
        /// <summary>Hatch ink weight.</summary>
        private const double HatchWeight = 0.13;

        public static void Draw(ISketchCanvas canvas, SketchModel sketch)
        {
            // Every shape receives the sketch's Scale, though only dimensions pass it on, to build
            // their label.
            foreach (SketchShape shape in sketch.Shapes) Draw(canvas, shape, sketch.Scale);
        }

        public static void Draw(ISketchCanvas canvas, SketchShape shape, double scale)
        {
            // Shapes with too few points are skipped silently; the routines below index Points[0]
            // and Points[1] directly and rely on this check.
            if (shape.Points.Count < SketchGeometry.MinimumPoints(shape.Kind)) return;
            switch (shape.Kind)
            {
                // All five kinds share one outline from SketchGeometry.Outline; arrows are added
                // afterwards only for lines and open polylines.
                case SketchShapeKind.Line:
                case SketchShapeKind.Polyline:
                case SketchShapeKind.Rectangle:
                case SketchShapeKind.Ellipse:
                case SketchShapeKind.Arc:
                    DrawContour(canvas, shape);
                    break;
                case SketchShapeKind.Text:
                    DrawTextShape(canvas, shape);
                    break;
                case SketchShapeKind.Dimension:
                    DrawDimension(canvas, shape, scale);
                    break;
                case SketchShapeKind.Level:
                    DrawLevel(canvas, shape);
                    break;
                case SketchShapeKind.Leader:
                    DrawLeader(canvas, shape);
                    break;
                case SketchShapeKind.Point:
                    DrawPointMark(canvas, shape);
                    break;
            }
        }

        /// <summary>Stroke, fill, hatch and arrowheads of a shape whose vertex chain is a contour.</summary>
        private static void DrawContour(ISketchCanvas canvas, SketchShape shape)
        {
            SketchPath outline = SketchGeometry.Outline(shape);
            // Fill and hatch apply only to closed contours and are painted before the outline, so
            // the stroke stays visible on top.
            if (shape.IsClosedContour)
            {
                if (!string.IsNullOrEmpty(shape.Fill)) canvas.DrawPath(outline, null, 0, SketchDash.Solid, shape.Fill);
                if (shape.Hatch != SketchHatch.None) DrawHatch(canvas, shape, outline);
            }
            canvas.DrawPath(outline, shape.Stroke, shape.Weight, shape.Dash, null);
            // Arrowheads are drawn only for a Line or an open Polyline; closed polylines,
            // rectangles, ellipses and arcs return here.
            if (shape.Kind != SketchShapeKind.Line && !(shape.Kind == SketchShapeKind.Polyline && !shape.Closed)) return;
            var points = shape.Points;
            // Each head takes its direction from the end segment: the start arrow points from the
            // second vertex to the first, the end arrow from the second-to-last vertex to the
            // last.
            if (shape.StartArrow) DrawArrow(canvas, points[1], points[0], shape);
            if (shape.EndArrow) DrawArrow(canvas, points[points.Count - 2], points[points.Count - 1], shape);
        }

        /// <summary>A filled triangular head at <paramref name="tip"/>, pointing away from <paramref name="from"/>.</summary>
        private static void DrawArrow(ISketchCanvas canvas, SketchPoint from, SketchPoint tip, SketchShape shape)
        {
            double length = from.DistanceTo(tip);
            // Coincident points give no direction, so no head is drawn rather than dividing by
            // zero.
            if (length < 1e-6) return;
            // Head length grows with ink weight but never drops below 2.2: weight 0.2 gives 2.2,
            // while weight 0.5 gives 3.5 with a half-width of 1.05 (0.30 of the length).
            double headLength = Math.Max(2.2, shape.Weight * 7);
            double dx = (tip.X - from.X) / length;
            double dy = (tip.Y - from.Y) / length;
            // The base point steps back from the tip along the unit direction; the two back
            // corners sit on either side of it along the perpendicular (-dy, dx).
            SketchPoint basePoint = tip.Offset(-dx * headLength, -dy * headLength);
            double half = headLength * 0.30;
            var path = new SketchPath();
            var figure = path.Begin(tip);
            figure.LineTo(basePoint.Offset(-dy * half, dx * half));
            figure.LineTo(basePoint.Offset(dy * half, -dx * half));
            figure.IsClosed = true;
            // The head is filled in the stroke colour with no outline, so it matches the line it
            // ends.
            canvas.DrawPath(path, null, 0, SketchDash.Solid, shape.Stroke);
        }

        /// <summary>Fills a closed contour with its hatch pattern, clipped to the contour.</summary>
        private static void DrawHatch(ISketchCanvas canvas, SketchShape shape, SketchPath contour)
        {
            // Bounds come from the flattened outline, so the curved edges of ellipses and arcs
            // count; a box of zero width or height, such as a collapsed rectangle, gets no hatch.
            var bounds = SketchBounds.Empty;
            foreach (var subpath in contour.Flatten())
                foreach (SketchPoint point in subpath) bounds.Include(point);
            if (bounds.IsEmpty || bounds.Width < 1e-6 || bounds.Height < 1e-6) return;

            // Pattern lines span the whole bounding box, and the clip below trims them to the
            // contour.
            var pattern = new SketchPath();
            switch (shape.Hatch)
            {
                case SketchHatch.Diagonal:
                    AddDiagonals(pattern, bounds, true);
                    break;
                case SketchHatch.BackDiagonal:
                    AddDiagonals(pattern, bounds, false);
                    break;
                case SketchHatch.Cross:
                    AddDiagonals(pattern, bounds, true);
                    AddDiagonals(pattern, bounds, false);
                    break;
                case SketchHatch.Horizontal:
                    // Lines sit on multiples of HatchStep from the first one not above Top: Top
                    // 3.1 gives 4, then 6 and 8 up to Bottom. Because they are tied to the page,
                    // neighbouring shapes' lines line up.
                    for (double y = Math.Ceiling(bounds.Top / HatchStep) * HatchStep; y <= bounds.Bottom; y += HatchStep)
                        pattern.Begin(new SketchPoint(bounds.Left, y)).LineTo(new SketchPoint(bounds.Right, y));
                    break;
                case SketchHatch.Vertical:
                    for (double x = Math.Ceiling(bounds.Left / HatchStep) * HatchStep; x <= bounds.Right; x += HatchStep)
                        pattern.Begin(new SketchPoint(x, bounds.Top)).LineTo(new SketchPoint(x, bounds.Bottom));
                    break;
                case SketchHatch.Dots:
                    AddDots(pattern, bounds);
                    break;
            }
            canvas.PushClip(contour);
            // Dots are closed spots, so they are filled in the stroke colour; line hatches are
            // stroked thinly at HatchWeight.
            if (shape.Hatch == SketchHatch.Dots) canvas.DrawPath(pattern, null, 0, SketchDash.Solid, shape.Stroke);
            else canvas.DrawPath(pattern, shape.Stroke, HatchWeight, SketchDash.Solid, null);
            canvas.PopClip();
        }

        /// <summary>One family of parallel diagonals, anchored so neighbouring shapes hatch at one pitch.</summary>
        private static void AddDiagonals(SketchPath path, SketchBounds bounds, bool forward)
        {
            // A family's lines satisfy x + y = s (or x − y = s) with consecutive s one step apart.
            // Dividing that step by the √2 length of the (1, ±1) normal brings the perpendicular
            // spacing back to HatchStep, the same pitch as horizontal hatching.
            double step = HatchStep * Math.Sqrt(2.0);
            if (forward)
            {
                // s is snapped up to a multiple of step, and Left + Top to Right + Bottom covers
                // every x + y value in the box. Each line runs from its crossing of Top to its
                // crossing of Bottom, and the clip trims any overshoot past Left and Right.
                double first = Math.Ceiling((bounds.Left + bounds.Top) / step) * step;
                double last = bounds.Right + bounds.Bottom;
                for (double s = first; s <= last; s += step)
                    path.Begin(new SketchPoint(s - bounds.Top, bounds.Top)).LineTo(new SketchPoint(s - bounds.Bottom, bounds.Bottom));
            }
            else
            {
                // Back diagonals use x − y = s; Left − Bottom and Right − Top are the smallest and
                // largest values of x − y in the box, so every line touching it is generated.
                double first = Math.Ceiling((bounds.Left - bounds.Bottom) / step) * step;
                double last = bounds.Right - bounds.Top;
                for (double s = first; s <= last; s += step)
                    path.Begin(new SketchPoint(s + bounds.Top, bounds.Top)).LineTo(new SketchPoint(s + bounds.Bottom, bounds.Bottom));
            }
        }

        /// <summary>A staggered grid of small round spots.</summary>
        private static void AddDots(SketchPath path, SketchBounds bounds)
        {
            int row = 0;
            for (double y = Math.Ceiling(bounds.Top / HatchStep) * HatchStep; y <= bounds.Bottom; y += HatchStep, row++)
            {
                // The stagger comes from the parity of y / HatchStep itself, so it is fixed to the
                // page: y = 4 gives index 2 and no shift, while y = 6 gives index 3 and a
                // half-step shift of 1.
                double offset = (long)Math.Round(y / HatchStep) % 2 == 0 ? 0 : HatchStep / 2;
                for (double x = Math.Ceiling(bounds.Left / HatchStep) * HatchStep + offset; x <= bounds.Right; x += HatchStep)
                    SketchGeometry.AddEllipse(path, new SketchPoint(x, y), 0.18, 0.18);
            }
        }

        /// <summary>
        /// Draws multi-line text at Points[0], split on '\n'. The em size is Size × 1.4 and lines
        /// are 1.2 em apart, so Size 5 gives 7 and a line step of 8.4.
        /// </summary>
        private static void DrawTextShape(ISketchCanvas canvas, SketchShape shape)
        {
            if (string.IsNullOrEmpty(shape.Text)) return;
            double emSize = shape.Size * 1.4;
            double lineStep = emSize * 1.2;
            SketchPoint anchor = shape.Points[0];
            string[] lines = shape.Text.Split('\n');
            for (int index = 0; index < lines.Length; index++)
            {
                double width = canvas.MeasureText(lines[index], emSize, shape.Bold);
                // Center moves a line back by half its own measured width and Right by the full
                // width, so each line of a block aligns on its own width.
                double alongLine = shape.Align == SketchTextAlign.Center ? -width / 2
                    : shape.Align == SketchTextAlign.Right ? -width : 0;
                // The offset is built unrotated, then rotated about the anchor by −Angle, so
                // successive lines stack along the text's own direction while DrawText receives
                // +Angle.
                SketchPoint origin = SketchGeometry.Rotate(anchor.Offset(alongLine, index * lineStep), anchor, -shape.Angle);
                canvas.DrawText(lines[index], origin, emSize, shape.Angle, shape.Bold, shape.Stroke);
            }
        }

        /// <summary>
        /// Draws the line between the points SketchGeometry.DimensionLine returns, extension lines
        /// from the two measured points, slanted ticks at both ends, and the label from
        /// DimensionText at the sketch scale.
        /// </summary>
        private static void DrawDimension(ISketchCanvas canvas, SketchShape shape, double scale)
        {
            var measured = shape.Points;
            SketchGeometry.DimensionLine(shape, out SketchPoint start, out SketchPoint end);
            double length = start.DistanceTo(end);
            if (length < 1e-6) return;
            double ux = (end.X - start.X) / length;
            double uy = (end.Y - start.Y) / length;
            // Dimension ink is capped at 0.25, so heavy shape weights never thicken dimensions.
            double inkWeight = Math.Min(shape.Weight, 0.25);

            var lines = new SketchPath();
            lines.Begin(start).LineTo(end);
            AddExtension(lines, measured[0], start);
            AddExtension(lines, measured[1], end);
            foreach (SketchPoint pip in new[] { start, end })
                lines.Begin(pip.Offset((-ux + uy) * 1.1, (-uy - ux) * 1.1)).LineTo(pip.Offset((ux - uy) * 1.1, (uy + ux) * 1.1));
            canvas.DrawPath(lines, shape.Stroke, inkWeight, SketchDash.Solid, null);

            string text = SketchGeometry.DimensionText(shape, scale);
            if (string.IsNullOrEmpty(text)) return;
            double angle = -Math.Atan2(uy, ux) * 180 / Math.PI;
            // Keeps the text angle within (−90, 90] by turning it 180 and reversing the direction.
            // A right-to-left line (ux −1, uy 0) gives −180, which becomes 0 with the direction
            // flipped to +x, so the centring below still works.
            if (angle > 90 || angle <= -90) { angle += angle > 90 ? -180 : 180; ux = -ux; uy = -uy; }
            double emSize = shape.Size * 1.4;
            double textWidth = canvas.MeasureText(text, emSize, shape.Bold);
            SketchPoint middle = new SketchPoint((start.X + end.X) / 2.0, (start.Y + end.Y) / 2.0);
            double normalX = uy;
            double normalY = -ux;
            const double lift = 0.8;
            // The origin is the midpoint moved back half the text width along the (possibly
            // flipped) direction, which centres the text, then moved 0.8 along the normal (uy,
            // −ux) to clear the line.
            SketchPoint origin = middle.Offset(-ux * textWidth / 2.0 + normalX * lift, -uy * textWidth / 2.0 + normalY * lift);
            canvas.DrawText(text, origin, emSize, angle, shape.Bold, shape.Stroke);
        }

        private static void AddExtension(SketchPath path, SketchPoint measured, SketchPoint onLine)
        {
            // The extension runs from the measured point toward the dimension line, starting 1.0
            // (gap) away from it and ending 1.5 (overshoot) past the line; spans of gap or less
            // draw nothing.
            double span = measured.DistanceTo(onLine);
            if (span < 1e-6) return;
            double dx = (onLine.X - measured.X) / span;
            double dy = (onLine.Y - measured.Y) / span;
            const double gap = 1.0;
            const double overshoot = 1.5;
            if (span <= gap) return;
            path.Begin(measured.Offset(dx * gap, dy * gap)).LineTo(onLine.Offset(dx * overshoot, dy * overshoot));
        }

        /// <summary>
        /// The elevation mark sits at Points[0]: a triangle with its apex on the point and its base
        /// offset by −markTop, a shelf from the base's right corner, and the label on the shelf's
        /// side away from the tip. With Size 4 the half-base is 2.2 and the offset 3.8.
        /// </summary>
        private static void DrawLevel(ISketchCanvas canvas, SketchShape shape)
        {
            SketchPoint tip = shape.Points[0];
            double emSize = shape.Size * 1.4;
            double markSize = shape.Size * 0.55;
            double markTop = shape.Size * 0.95;
            string label = shape.Text ?? string.Empty;
            // The shelf is at least 2 × Size long even with an empty label, so the mark always has
            // a shelf.
            double width = Math.Max(canvas.MeasureText(label, emSize, shape.Bold), shape.Size * 2.0);

            var triangle = new SketchPath();
            var borderedTriangle = triangle.Begin(tip);
            borderedTriangle.LineTo(tip.Offset(-markSize, -markTop));
            borderedTriangle.LineTo(tip.Offset(markSize, -markTop));
            borderedTriangle.IsClosed = true;
            canvas.DrawPath(triangle, shape.Stroke, shape.Weight, SketchDash.Solid,
                string.IsNullOrEmpty(shape.Fill) ? null : shape.Fill);

            var shelf = new SketchPath();
            shelf.Begin(tip.Offset(markSize, -markTop)).LineTo(tip.Offset(markSize + width + 1.5, -markTop));
            canvas.DrawPath(shelf, shape.Stroke, shape.Weight, SketchDash.Solid, null);

            if (label.Length > 0)
                canvas.DrawText(label, tip.Offset(markSize + 1.0, -markTop - 0.9), emSize, 0, shape.Bold, shape.Stroke);
        }

        /// <summary>
        /// Points[0] is the arrow tip and Points[1] the elbow where the horizontal shelf starts;
        /// only the first line of text is shown.
        /// </summary>
        private static void DrawLeader(ISketchCanvas canvas, SketchShape shape)
        {
            SketchPoint tip = shape.Points[0];
            SketchPoint head = shape.Points[1];
            double emSize = shape.Size * 1.4;
            string label = shape.Text ?? string.Empty;
            double width = canvas.MeasureText(label.Split('\n')[0], emSize, shape.Bold);
            // The shelf follows the leader: it runs right when the elbow is level with or right of
            // the tip, otherwise left, so it never doubles back over the leader.
            bool toTheRight = head.X >= tip.X;
            SketchPoint shelfEnd = head.Offset(toTheRight ? width + 1.5 : -(width + 1.5), 0);

            var path = new SketchPath();
            var leader = path.Begin(tip);
            leader.LineTo(head);
            // The shelf is added only when there is a label; the dash applies to leader and shelf,
            // while the head is always solid.
            if (label.Length > 0) leader.LineTo(shelfEnd);
            canvas.DrawPath(path, shape.Stroke, shape.Weight, shape.Dash, null);
            // The head sits at the tip, oriented from the elbow toward it.
            DrawArrow(canvas, head, tip, shape);

            if (label.Length > 0)
                canvas.DrawText(label.Split('\n')[0], (toTheRight ? head : shelfEnd).Offset(0.75, -0.9),
                    emSize, 0, shape.Bold, shape.Stroke);
        }

        private static void DrawPointMark(ISketchCanvas canvas, SketchShape shape)
        {
            SketchPoint center = shape.Points[0];
            // The ring radius is 0.3 × Size with a floor of 0.9: Size 2 gives 0.9, while Size 5
            // gives 1.5 and cross arms of 2.55.
            double ring = Math.Max(0.9, shape.Size * 0.3);
            double emSize = shape.Size * 1.4;
            var circle = new SketchPath();
            SketchGeometry.AddEllipse(circle, center, ring, ring);
            canvas.DrawPath(circle, shape.Stroke, shape.Weight, SketchDash.Solid,
                string.IsNullOrEmpty(shape.Fill) ? "#FFFFFF" : shape.Fill);
            var cross = new SketchPath();
            double arm = ring * 1.7;
            cross.Begin(center.Offset(-arm, 0)).LineTo(center.Offset(arm, 0));
            cross.Begin(center.Offset(0, -arm)).LineTo(center.Offset(0, arm));
            canvas.DrawPath(cross, shape.Stroke, Math.Min(shape.Weight, 0.25), SketchDash.Solid, null);
            if (!string.IsNullOrEmpty(shape.Text))
                canvas.DrawText(shape.Text, center.Offset(ring + 0.8, -ring - 0.6), emSize, 0, shape.Bold, shape.Stroke);
        }

        /// <summary>The on/off pattern, in points, that a dash renders with. <c>null</c> means a solid line.</summary>
        public static double[] DashPattern(SketchDash dash, double weight)
        {
            // Dash lengths scale with weight, floored at 0.25: weight 0.5 gives Dashed {4, 2}, and
            // any weight of 0.25 or less gives {2, 1}.
            double unit = Math.Max(weight, 0.25);
            switch (dash)
            {
                case SketchDash.Dashed: return new[] { unit * 8, unit * 4 };
                case SketchDash.Dotted: return new[] { unit * 1.2, unit * 3 };
                case SketchDash.DashDot: return new[] { unit * 10, unit * 3, unit * 1.2, unit * 3 };
                default: return null;
            }
        }
    }
}
