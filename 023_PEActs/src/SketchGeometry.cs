/*
 * Geometry of sketch shapes in millimetres, with y growing down the sheet: how many points each
 * kind needs, the outline a shape is drawn with, circles and arcs as cubic curves, the dimension
 * line and its label, and the picking, snapping and editing the sketch editor does with the
 * shapes (extent, hit test, box selection, snap to key points, ortho, move, quarter turn, mirror).
 * Text is never measured here: where a text's extent matters it is estimated from its length and
 * size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PEActs
{
    public static class SketchGeometry
    {
        /// <summary>
        /// Control-point distance, as a share of the radius, that makes one cubic curve a quarter
        /// of a circle.
        /// </summary>
        private const double Kappa = 0.5522847498307936;

        /// <summary>
        /// Estimated width of one character, as a share of the em size, for text that has no canvas
        /// to measure it.
        /// </summary>
        private const double CharWidth = 0.55;

        /// <summary>
        /// Text, level and point marks stand on one point; an arc runs through three and a
        /// dimension has two measured points and the place of its line; every other kind needs
        /// two.
        /// </summary>
        public static int MinimumPoints(SketchShapeKind kind)
        {
            switch (kind)
            {
                case SketchShapeKind.Text:
                case SketchShapeKind.Level:
                case SketchShapeKind.Point:
                    return 1;
                case SketchShapeKind.Arc:
                case SketchShapeKind.Dimension:
                    return 3;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// A rectangle from two opposite corners, an ellipse inside the box of two opposite
        /// corners, an arc through its three points (three points in a line stay a broken line),
        /// and the vertex chain of every other kind, closed only for a closed polyline.
        /// </summary>
        public static SketchPath Outline(SketchShape shape)
        {
            List<SketchPoint> points = shape.Points;
            switch (shape.Kind)
            {
                case SketchShapeKind.Rectangle:
                    if (points.Count >= 2)
                    {
                        SketchBounds box = SketchBounds.FromPoints(points[0], points[1]);
                        return SketchPath.Polyline(new[]
                        {
                            new SketchPoint(box.Left, box.Top), new SketchPoint(box.Right, box.Top),
                            new SketchPoint(box.Right, box.Bottom), new SketchPoint(box.Left, box.Bottom)
                        }, true);
                    }
                    break;
                case SketchShapeKind.Ellipse:
                    if (points.Count >= 2)
                    {
                        SketchBounds box = SketchBounds.FromPoints(points[0], points[1]);
                        SketchPath path = new SketchPath();
                        AddEllipse(path, box.Center, box.Width / 2, box.Height / 2);
                        return path;
                    }
                    break;
                case SketchShapeKind.Arc:
                    if (points.Count >= 3)
                    {
                        SketchArc arc = ArcThrough(points[0], points[1], points[2]);
                        if (arc.IsValid)
                        {
                            SketchPath path = new SketchPath();
                            AddArc(path.Begin(points[0]), arc, points[2]);
                            return path;
                        }
                    }
                    break;
            }
            return SketchPath.Polyline(points, shape.Kind == SketchShapeKind.Polyline && shape.Closed);
        }

        /// <summary>
        /// Adds a closed ellipse as four quarter curves, starting at its rightmost point.
        /// </summary>
        public static void AddEllipse(SketchPath path, SketchPoint center, double radiusX, double radiusY)
        {
            double kx = radiusX * Kappa, ky = radiusY * Kappa;
            SketchFigure figure = path.Begin(center.Offset(radiusX, 0));
            figure.CurveTo(center.Offset(radiusX, ky), center.Offset(kx, radiusY), center.Offset(0, radiusY));
            figure.CurveTo(center.Offset(-kx, radiusY), center.Offset(-radiusX, ky), center.Offset(-radiusX, 0));
            figure.CurveTo(center.Offset(-radiusX, -ky), center.Offset(-kx, -radiusY), center.Offset(0, -radiusY));
            figure.CurveTo(center.Offset(kx, -radiusY), center.Offset(radiusX, -ky), center.Offset(radiusX, 0));
            figure.IsClosed = true;
        }

        /// <summary>
        /// Continues a figure that stands on the arc's start with the arc, as curves of at most a
        /// quarter turn each; the last one ends exactly on <paramref name="end"/>.
        /// </summary>
        private static void AddArc(SketchFigure figure, SketchArc arc, SketchPoint end)
        {
            int pieces = Math.Max(1, (int)Math.Ceiling(Math.Abs(arc.SweepAngle) / (Math.PI / 2) - 1e-9));
            double step = arc.SweepAngle / pieces;
            double k = 4.0 / 3.0 * Math.Tan(step / 4) * arc.Radius;
            double angle = arc.StartAngle;
            for (int i = 0; i < pieces; i++)
            {
                double next = angle + step;
                SketchPoint from = PointAt(arc, angle);
                SketchPoint to = i == pieces - 1 ? end : PointAt(arc, next);
                figure.CurveTo(from.Offset(-Math.Sin(angle) * k, Math.Cos(angle) * k),
                    PointAt(arc, next).Offset(Math.Sin(next) * k, -Math.Cos(next) * k), to);
                angle = next;
            }
        }

        private static SketchPoint PointAt(SketchArc arc, double angle)
        {
            return arc.Center.Offset(arc.Radius * Math.Cos(angle), arc.Radius * Math.Sin(angle));
        }

        /// <summary>
        /// The circle through three points, with the start angle of the first point and the signed
        /// sweep, in radians, that reaches the third point by way of the second. Points in a line
        /// (or repeated) give an arc that is not valid.
        /// </summary>
        public static SketchArc ArcThrough(SketchPoint start, SketchPoint middle, SketchPoint end)
        {
            double d = 2 * (start.X * (middle.Y - end.Y) + middle.X * (end.Y - start.Y) + end.X * (start.Y - middle.Y));
            double size = Math.Max(start.DistanceTo(middle), Math.Max(middle.DistanceTo(end), start.DistanceTo(end)));
            if (size < 1e-9 || Math.Abs(d) < 1e-9 * size * size)
            {
                return new SketchArc();
            }

            double s2 = start.X * start.X + start.Y * start.Y;
            double m2 = middle.X * middle.X + middle.Y * middle.Y;
            double e2 = end.X * end.X + end.Y * end.Y;
            SketchPoint center = new SketchPoint(
                (s2 * (middle.Y - end.Y) + m2 * (end.Y - start.Y) + e2 * (start.Y - middle.Y)) / d,
                (s2 * (end.X - middle.X) + m2 * (start.X - end.X) + e2 * (middle.X - start.X)) / d);
            double a0 = Math.Atan2(start.Y - center.Y, start.X - center.X);
            double toMiddle = Turn(Math.Atan2(middle.Y - center.Y, middle.X - center.X) - a0);
            double toEnd = Turn(Math.Atan2(end.Y - center.Y, end.X - center.X) - a0);
            // Going the positive way round reaches the middle before the end, or else the arc runs
            // the negative way.
            double sweep = toMiddle < toEnd ? toEnd : toEnd - 2 * Math.PI;
            return new SketchArc { IsValid = true, Center = center, Radius = center.DistanceTo(start), StartAngle = a0, SweepAngle = sweep };
        }

        /// <summary>An angle brought into [0, 2π).</summary>
        private static double Turn(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        /// <summary>
        /// Turns a point about a centre by degrees, clockwise on the sheet (y grows downward), so
        /// that −Angle turns with the text angle that the canvas takes counter-clockwise.
        /// </summary>
        public static SketchPoint Rotate(SketchPoint point, SketchPoint center, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            double cos = Math.Cos(radians), sin = Math.Sin(radians);
            double dx = point.X - center.X, dy = point.Y - center.Y;
            return new SketchPoint(center.X + dx * cos - dy * sin, center.Y + dx * sin + dy * cos);
        }

        /// <summary>
        /// The dimension line runs parallel to the two measured points through the third point, so
        /// its ends are the measured points moved across to it. Coincident measured points give a
        /// line of no length.
        /// </summary>
        public static void DimensionLine(SketchShape shape, out SketchPoint start, out SketchPoint end)
        {
            SketchPoint a = shape.Points[0], b = shape.Points[1], place = shape.Points[2];
            double length = a.DistanceTo(b);
            if (length < 1e-9)
            {
                start = a;
                end = b;
                return;
            }
            double nx = -(b.Y - a.Y) / length, ny = (b.X - a.X) / length;
            double offset = (place.X - a.X) * nx + (place.Y - a.Y) * ny;
            start = a.Offset(nx * offset, ny * offset);
            end = b.Offset(nx * offset, ny * offset);
        }

        /// <summary>
        /// The typed label wins. Without one, a sketch with a scale shows the measured length in
        /// metres, two decimals with a decimal comma (at 1:100, 27.5 mm gives "2,75"); a sketch
        /// without a scale shows nothing.
        /// </summary>
        public static string DimensionText(SketchShape shape, double scale)
        {
            if (!String.IsNullOrWhiteSpace(shape.Text))
            {
                return shape.Text.Trim();
            }
            if (!(scale > 0))
            {
                return String.Empty;
            }
            double meters = shape.Points[0].DistanceTo(shape.Points[1]) * scale / 1000;
            return meters.ToString("0.00", CultureInfo.GetCultureInfo("bg-BG"));
        }

        /// <summary>
        /// The extent of everything a shape draws: its outline, or for shapes with text the marks
        /// and the estimated text boxes.
        /// </summary>
        public static SketchBounds Bounds(SketchShape shape)
        {
            SketchBounds bounds = SketchBounds.Empty;
            List<SketchPoint> points = shape.Points;
            if (points.Count < MinimumPoints(shape.Kind))
            {
                return bounds;
            }
            double em = shape.Size * 1.4;
            string text = shape.Text ?? String.Empty;
            switch (shape.Kind)
            {
                case SketchShapeKind.Text:
                {
                    string[] lines = text.Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        double width = TextWidth(lines[i], em, shape.Bold);
                        double shift = shape.Align == SketchTextAlign.Center ? -width / 2
                            : shape.Align == SketchTextAlign.Right ? -width : 0;
                        double baseline = i * em * 1.2;
                        foreach (SketchPoint corner in new[]
                        {
                            points[0].Offset(shift, baseline - em * 0.8), points[0].Offset(shift + width, baseline - em * 0.8),
                            points[0].Offset(shift + width, baseline + em * 0.25), points[0].Offset(shift, baseline + em * 0.25)
                        })
                        {
                            bounds.Include(Rotate(corner, points[0], -shape.Angle));
                        }
                    }
                    break;
                }
                case SketchShapeKind.Dimension:
                {
                    SketchPoint start, end;
                    DimensionLine(shape, out start, out end);
                    bounds.Include(points[0]);
                    bounds.Include(points[1]);
                    bounds.Include(start);
                    bounds.Include(end);
                    double half = TextWidth(DimensionText(shape, 0), em, shape.Bold) / 2;
                    SketchPoint middle = new SketchPoint((start.X + end.X) / 2, (start.Y + end.Y) / 2);
                    bounds.Include(middle.Offset(-half, -half - em));
                    bounds.Include(middle.Offset(half, half + em));
                    break;
                }
                case SketchShapeKind.Level:
                {
                    double markSize = shape.Size * 0.55, markTop = shape.Size * 0.95;
                    double width = Math.Max(TextWidth(text, em, shape.Bold), shape.Size * 2.0);
                    bounds.Include(points[0]);
                    bounds.Include(points[0].Offset(-markSize, -markTop - 0.9 - em * 0.8));
                    bounds.Include(points[0].Offset(markSize + width + 1.5, -markTop));
                    break;
                }
                case SketchShapeKind.Leader:
                {
                    string first = text.Split('\n')[0];
                    double width = TextWidth(first, em, shape.Bold);
                    SketchPoint head = points[1];
                    bounds.Include(points[0]);
                    bounds.Include(head);
                    if (first.Length > 0)
                    {
                        bounds.Include(head.Offset(head.X >= points[0].X ? width + 1.5 : -(width + 1.5), -0.9 - em * 0.8));
                    }
                    break;
                }
                case SketchShapeKind.Point:
                {
                    double ring = Math.Max(0.9, shape.Size * 0.3), arm = ring * 1.7;
                    bounds.Include(points[0].Offset(-arm, -arm));
                    bounds.Include(points[0].Offset(arm, arm));
                    if (text.Length > 0)
                    {
                        SketchPoint origin = points[0].Offset(ring + 0.8, -ring - 0.6);
                        bounds.Include(origin.Offset(TextWidth(text, em, shape.Bold), -em * 0.8));
                    }
                    break;
                }
                default:
                    foreach (List<SketchPoint> line in Outline(shape).Flatten())
                    {
                        foreach (SketchPoint point in line)
                        {
                            bounds.Include(point);
                        }
                    }
                    break;
            }
            return bounds;
        }

        private static double TextWidth(string text, double em, bool bold)
        {
            return (text ?? String.Empty).Length * em * (bold ? CharWidth * 1.1 : CharWidth);
        }

        /// <summary>
        /// The topmost shape under a point: one whose line passes within the tolerance, a filled
        /// or hatched contour around the point, or a shape with text whose extent holds it.
        /// </summary>
        public static SketchShape ShapeAt(SketchModel sketch, SketchPoint point, double tolerance)
        {
            if (sketch == null)
            {
                return null;
            }
            for (int i = sketch.Shapes.Count - 1; i >= 0; i--)
            {
                SketchShape shape = sketch.Shapes[i];
                if (shape.Points.Count < MinimumPoints(shape.Kind))
                {
                    continue;
                }
                if (shape.HasText)
                {
                    SketchBounds box = Bounds(shape);
                    if (point.X >= box.Left - tolerance && point.X <= box.Right + tolerance
                        && point.Y >= box.Top - tolerance && point.Y <= box.Bottom + tolerance)
                    {
                        return shape;
                    }
                    continue;
                }
                List<List<SketchPoint>> lines = Outline(shape).Flatten();
                foreach (List<SketchPoint> line in lines)
                {
                    for (int j = 1; j < line.Count; j++)
                    {
                        if (DistanceToSegment(point, line[j - 1], line[j]) <= tolerance + shape.Weight / 2)
                        {
                            return shape;
                        }
                    }
                }
                if (shape.IsClosedContour && (!String.IsNullOrEmpty(shape.Fill) || shape.Hatch != SketchHatch.None)
                    && lines.Count > 0 && IsInside(lines[0], point))
                {
                    return shape;
                }
            }
            return null;
        }

        /// <summary>
        /// The shapes a selection box takes: those wholly inside it, and with
        /// <paramref name="crossing"/> also those it touches.
        /// </summary>
        public static List<SketchShape> ShapesIn(SketchModel sketch, SketchBounds area, bool crossing)
        {
            List<SketchShape> found = new List<SketchShape>();
            if (sketch == null)
            {
                return found;
            }
            foreach (SketchShape shape in sketch.Shapes)
            {
                SketchBounds box = Bounds(shape);
                if (box.IsEmpty)
                {
                    continue;
                }
                if (area.Contains(box) || (crossing && area.Intersects(box) && Touches(shape, area)))
                {
                    found.Add(shape);
                }
            }
            return found;
        }

        private static bool Touches(SketchShape shape, SketchBounds area)
        {
            if (shape.HasText)
            {
                return true;
            }
            List<List<SketchPoint>> lines = Outline(shape).Flatten();
            foreach (List<SketchPoint> line in lines)
            {
                for (int i = 0; i < line.Count; i++)
                {
                    if (area.Contains(line[i]) || (i > 0 && SegmentCrosses(line[i - 1], line[i], area)))
                    {
                        return true;
                    }
                }
            }
            // A contour can hold the whole box without its outline reaching it.
            return shape.IsClosedContour && lines.Count > 0 && IsInside(lines[0], new SketchPoint(area.Left, area.Top));
        }

        /// <summary>Whether a segment passes through a rectangle (Liang–Barsky clipping).</summary>
        private static bool SegmentCrosses(SketchPoint a, SketchPoint b, SketchBounds area)
        {
            double t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { a.X - area.Left, area.Right - a.X, a.Y - area.Top, area.Bottom - a.Y };
            for (int i = 0; i < 4; i++)
            {
                if (Math.Abs(p[i]) < 1e-12)
                {
                    if (q[i] < 0)
                    {
                        return false;
                    }
                    continue;
                }
                double t = q[i] / p[i];
                if (p[i] < 0)
                {
                    t0 = Math.Max(t0, t);
                }
                else
                {
                    t1 = Math.Min(t1, t);
                }
                if (t0 > t1)
                {
                    return false;
                }
            }
            return true;
        }

        private static double DistanceToSegment(SketchPoint point, SketchPoint a, SketchPoint b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, length2 = dx * dx + dy * dy;
            if (length2 < 1e-18)
            {
                return point.DistanceTo(a);
            }
            double t = Math.Max(0, Math.Min(1, ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / length2));
            return point.DistanceTo(a.Offset(dx * t, dy * t));
        }

        /// <summary>Even-odd test of a point against a closed outline.</summary>
        private static bool IsInside(List<SketchPoint> outline, SketchPoint point)
        {
            bool inside = false;
            for (int i = 0, j = outline.Count - 1; i < outline.Count; j = i++)
            {
                SketchPoint a = outline[i], b = outline[j];
                if ((a.Y > point.Y) != (b.Y > point.Y)
                    && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// The nearest key point of the other shapes within the tolerance - a vertex, the middle of
        /// a side, the centre of a circle or arc - with <paramref name="snapped"/> set; otherwise
        /// the point on the grid (when the step is above zero) or the point itself.
        /// </summary>
        public static SketchPoint Snap(SketchModel sketch, SketchPoint point, double tolerance, double grid,
            ICollection<SketchShape> ignore, out bool snapped)
        {
            snapped = false;
            SketchPoint best = point;
            double bestDistance = tolerance;
            if (sketch != null)
            {
                foreach (SketchShape shape in sketch.Shapes)
                {
                    if ((ignore != null && ignore.Contains(shape)) || shape.Points.Count < MinimumPoints(shape.Kind))
                    {
                        continue;
                    }
                    foreach (SketchPoint key in KeyPoints(shape))
                    {
                        double distance = key.DistanceTo(point);
                        if (distance <= bestDistance)
                        {
                            best = key;
                            bestDistance = distance;
                            snapped = true;
                        }
                    }
                }
            }
            if (snapped)
            {
                return best;
            }
            if (grid > 0)
            {
                return new SketchPoint(Math.Round(point.X / grid) * grid, Math.Round(point.Y / grid) * grid);
            }
            return point;
        }

        private static List<SketchPoint> KeyPoints(SketchShape shape)
        {
            List<SketchPoint> keys = new List<SketchPoint>();
            List<SketchPoint> points = shape.Points;
            switch (shape.Kind)
            {
                case SketchShapeKind.Rectangle:
                case SketchShapeKind.Ellipse:
                {
                    SketchBounds box = SketchBounds.FromPoints(points[0], points[1]);
                    SketchPoint c = box.Center;
                    if (shape.Kind == SketchShapeKind.Rectangle)
                    {
                        keys.Add(new SketchPoint(box.Left, box.Top));
                        keys.Add(new SketchPoint(box.Right, box.Top));
                        keys.Add(new SketchPoint(box.Right, box.Bottom));
                        keys.Add(new SketchPoint(box.Left, box.Bottom));
                    }
                    keys.Add(c);
                    keys.Add(new SketchPoint(box.Left, c.Y));
                    keys.Add(new SketchPoint(box.Right, c.Y));
                    keys.Add(new SketchPoint(c.X, box.Top));
                    keys.Add(new SketchPoint(c.X, box.Bottom));
                    break;
                }
                case SketchShapeKind.Arc:
                {
                    keys.AddRange(points);
                    SketchArc arc = ArcThrough(points[0], points[1], points[2]);
                    if (arc.IsValid)
                    {
                        keys.Add(arc.Center);
                    }
                    break;
                }
                case SketchShapeKind.Line:
                case SketchShapeKind.Polyline:
                {
                    keys.AddRange(points);
                    int count = shape.Kind == SketchShapeKind.Polyline && shape.Closed ? points.Count + 1 : points.Count;
                    for (int i = 1; i < count; i++)
                    {
                        SketchPoint a = points[i - 1], b = points[i % points.Count];
                        keys.Add(new SketchPoint((a.X + b.X) / 2, (a.Y + b.Y) / 2));
                    }
                    break;
                }
                default:
                    keys.AddRange(points);
                    break;
            }
            return keys;
        }

        /// <summary>
        /// Keeps the larger of the two moves from <paramref name="from"/>, so the result lies
        /// straight across or straight down from it.
        /// </summary>
        public static SketchPoint Ortho(SketchPoint from, SketchPoint to)
        {
            return Math.Abs(to.X - from.X) >= Math.Abs(to.Y - from.Y)
                ? new SketchPoint(to.X, from.Y)
                : new SketchPoint(from.X, to.Y);
        }

        public static void Move(SketchShape shape, double dx, double dy)
        {
            for (int i = 0; i < shape.Points.Count; i++)
            {
                shape.Points[i] = shape.Points[i].Offset(dx, dy);
            }
        }

        /// <summary>
        /// A quarter turn clockwise about the centre. Rectangles and ellipses stay boxes of two
        /// corners, and a text turns with its points.
        /// </summary>
        public static void RotateQuarter(IEnumerable<SketchShape> shapes, SketchPoint center)
        {
            foreach (SketchShape shape in shapes)
            {
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    shape.Points[i] = Rotate(shape.Points[i], center, 90);
                }
                if (shape.Kind == SketchShapeKind.Text)
                {
                    shape.Angle = NormalizeAngle(shape.Angle - 90);
                }
            }
        }

        /// <summary>
        /// Mirrors left to right (<paramref name="horizontally"/>) or top to bottom about the
        /// centre. A text keeps reading forward: only its slope is reflected.
        /// </summary>
        public static void Mirror(IEnumerable<SketchShape> shapes, SketchPoint center, bool horizontally)
        {
            foreach (SketchShape shape in shapes)
            {
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    SketchPoint p = shape.Points[i];
                    shape.Points[i] = horizontally ? new SketchPoint(2 * center.X - p.X, p.Y) : new SketchPoint(p.X, 2 * center.Y - p.Y);
                }
                if (shape.Kind == SketchShapeKind.Text)
                {
                    shape.Angle = NormalizeAngle(-shape.Angle);
                }
            }
        }

        /// <summary>An angle in degrees brought into (−180, 180].</summary>
        private static double NormalizeAngle(double degrees)
        {
            degrees %= 360;
            if (degrees > 180) degrees -= 360;
            if (degrees <= -180) degrees += 360;
            return degrees + 0;
        }
    }
}
