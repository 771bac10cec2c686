/*
 * Declares kind enumerations for scene items, sizes, shapes and snaps, plus a snap result that
 * pairs a point and its kind with optional guide points on each axis, and DetailGeometry, the
 * geometry every detail job passes through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PEActs;

namespace PEDetail
{
    public enum DetailSceneKind { Shape, ViewTitle, Legend, TitleBlock }
    public enum DetailSizeKind { Length, Angle, Segment, Width, Height, Diameter, Radius, Thickness, Skew }
    public enum DetailShapeKind { Line, Polyline, Rectangle, Ellipse, Arc, Band, Text, TextBlock, Dimension, Level, Leader, Position, Slope, BreakLine, Insert }
    public enum DetailSnapKind { None, Grid, End, Middle, Center, Intersection, Perpendicular, Nearest, Guide }

    public struct DetailSnap
    {
        public SketchPoint Point;
        public DetailSnapKind Kind;
        /// <summary>
        /// Each HasGuide flag pairs with the guide point of the same axis, and a default struct
        /// leaves both flags false.
        /// </summary>
        public bool HasGuideX;
        public bool HasGuideY;
        public SketchPoint GuideX;
        public SketchPoint GuideY;
    }

    /// <summary>
    /// Geometry of detail shapes in drawing millimetres, y growing down the sheet and angles in
    /// degrees counter-clockwise as the sheet shows them: outlines, bands and their far edges,
    /// picking and snapping, and the editing tools (move, rotate, mirror, offset, trim, extend,
    /// fillet, chamfer, stacking bands) with the typed point input.
    /// </summary>
    public static class DetailGeometry
    {
        private const double Epsilon = 1e-9;

        /// <summary>
        /// Texts, levels and inserts stand on one point; an arc runs through three and a dimension
        /// has at least two anchors and the place of its line; every other kind needs two.
        /// </summary>
        public static int MinimumPoints(DetailShapeKind kind)
        {
            switch (kind)
            {
                case DetailShapeKind.Text:
                case DetailShapeKind.TextBlock:
                case DetailShapeKind.Level:
                case DetailShapeKind.Insert:
                    return 1;
                case DetailShapeKind.Arc:
                case DetailShapeKind.Dimension:
                    return 3;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Rectangles, ellipses and arcs as the sketch draws them, a band as the closed section
        /// between its two edges, and the vertex chain of every other kind (closed only for a
        /// closed polyline).
        /// </summary>
        public static SketchPath Outline(DetailShape shape)
        {
            List<SketchPoint> points = shape.Points;
            switch (shape.Kind)
            {
                case DetailShapeKind.Rectangle:
                    return SketchGeometry.Outline(new SketchShape { Kind = SketchShapeKind.Rectangle, Points = points });
                case DetailShapeKind.Ellipse:
                    return SketchGeometry.Outline(new SketchShape { Kind = SketchShapeKind.Ellipse, Points = points });
                case DetailShapeKind.Arc:
                    return SketchGeometry.Outline(new SketchShape { Kind = SketchShapeKind.Arc, Points = points });
                case DetailShapeKind.Band:
                    if (points.Count >= 2 && shape.Thickness > 0)
                    {
                        // The drawn line is one edge and the far edge the other; a centred band
                        // has an edge half the thickness away on each side.
                        List<SketchPoint> near = shape.Side == DetailBandSide.Center
                            ? OffsetPolyline(points, -shape.Thickness / 2, false) : new List<SketchPoint>(points);
                        List<SketchPoint> far = BandFarEdge(shape);
                        far.Reverse();
                        near.AddRange(far);
                        return SketchPath.Polyline(near, true);
                    }
                    break;
            }
            return SketchPath.Polyline(points, shape.Kind == DetailShapeKind.Polyline && shape.Closed);
        }

        /// <summary>
        /// The edge of a band across its thickness from the drawn line: on the left or the right of
        /// the drawing direction, and for a centred band the left edge, half the thickness away.
        /// A band with no thickness has none.
        /// </summary>
        public static List<SketchPoint> BandFarEdge(DetailShape band)
        {
            if (band.Points.Count < 2 || !(band.Thickness > 0))
            {
                return new List<SketchPoint>();
            }
            switch (band.Side)
            {
                case DetailBandSide.Right: return OffsetPolyline(band.Points, -band.Thickness, false);
                case DetailBandSide.Center: return OffsetPolyline(band.Points, band.Thickness / 2, false);
                default: return OffsetPolyline(band.Points, band.Thickness, false);
            }
        }

        /// <summary>
        /// A parallel copy of a vertex chain, <paramref name="distance"/> to the left of the
        /// drawing direction (negative to the right), with mitred corners.
        /// </summary>
        private static List<SketchPoint> OffsetPolyline(IList<SketchPoint> source, double distance, bool closed)
        {
            List<SketchPoint> points = new List<SketchPoint>();
            foreach (SketchPoint point in source)
            {
                if (points.Count == 0 || points[points.Count - 1].DistanceTo(point) > Epsilon)
                {
                    points.Add(point);
                }
            }
            if (closed && points.Count > 2 && points[0].DistanceTo(points[points.Count - 1]) <= Epsilon)
            {
                points.RemoveAt(points.Count - 1);
            }
            int n = points.Count;
            if (n < 2)
            {
                return points;
            }
            int segments = closed ? n : n - 1;
            SketchPoint[] normals = new SketchPoint[segments];
            for (int i = 0; i < segments; i++)
            {
                normals[i] = LeftNormal(points[i], points[(i + 1) % n]);
            }
            List<SketchPoint> result = new List<SketchPoint>(n);
            for (int i = 0; i < n; i++)
            {
                SketchPoint before, after;
                if (!closed && i == 0)
                {
                    before = after = normals[0];
                }
                else if (!closed && i == n - 1)
                {
                    before = after = normals[segments - 1];
                }
                else
                {
                    before = normals[(i - 1 + segments) % segments];
                    after = normals[i % segments];
                }
                // The mitre point lies on both offset sides: the vertex moved along the sum of the
                // two normals, divided by 1 + cos of the turn.
                double join = 1 + before.X * after.X + before.Y * after.Y;
                result.Add(join < 1e-6
                    ? points[i].Offset(after.X * distance, after.Y * distance)
                    : points[i].Offset((before.X + after.X) * distance / join, (before.Y + after.Y) * distance / join));
            }
            return result;
        }

        /// <summary>The unit normal on the left of a → b as the sheet shows it (y down).</summary>
        private static SketchPoint LeftNormal(SketchPoint a, SketchPoint b)
        {
            double length = a.DistanceTo(b);
            return length < Epsilon ? new SketchPoint(0, 0) : new SketchPoint((b.Y - a.Y) / length, -(b.X - a.X) / length);
        }

        /// <summary>
        /// The shape's outline flattened into point lists; an insert gives the lines of its block's
        /// drawing shapes placed where it puts them (at most five nested levels).
        /// </summary>
        public static List<List<SketchPoint>> Polylines(DetailDocumentModel document, DetailShape shape, int depth = 0)
        {
            if (shape.Kind != DetailShapeKind.Insert)
            {
                return Outline(shape).Flatten();
            }
            List<List<SketchPoint>> result = new List<List<SketchPoint>>();
            DetailBlock block = document == null ? null : document.FindBlock(shape.Block);
            if (block == null || depth > 4 || shape.Points.Count < 1)
            {
                return result;
            }
            DetailTransform transform = DetailTransform.ForInsert(shape);
            foreach (DetailShape child in block.Shapes)
            {
                if (!child.IsGeometry || child.Points.Count < MinimumPoints(child.Kind))
                {
                    continue;
                }
                foreach (List<SketchPoint> line in Polylines(document, child, depth + 1))
                {
                    result.Add(transform.Apply(line));
                }
            }
            return result;
        }

        public static SketchPoint Middle(SketchPoint a, SketchPoint b)
        {
            return new SketchPoint((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }

        /// <summary>
        /// Turns a point about a centre by degrees counter-clockwise on the sheet, the way text
        /// angles and inserts turn.
        /// </summary>
        public static SketchPoint Rotate(SketchPoint point, SketchPoint center, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            double cos = Math.Cos(radians), sin = Math.Sin(radians);
            double dx = point.X - center.X, dy = point.Y - center.Y;
            return new SketchPoint(center.X + dx * cos + dy * sin, center.Y - dx * sin + dy * cos);
        }

        /// <summary>
        /// Turns shapes together about a centre. A text and an insert turn their angle with them.
        /// A rectangle turned by other than a quarter turn becomes a closed polyline; an ellipse,
        /// which has no angle of its own, then only moves its centre.
        /// </summary>
        public static void Rotate(IEnumerable<DetailShape> shapes, SketchPoint center, double degrees)
        {
            bool quarter = Math.Abs(Math.IEEERemainder(degrees, 90)) < Epsilon;
            foreach (DetailShape shape in shapes)
            {
                Map(shape, delegate(SketchPoint p) { return Rotate(p, center, degrees); }, quarter);
                if (shape.Kind == DetailShapeKind.Text || shape.Kind == DetailShapeKind.Insert)
                {
                    shape.Angle = NormalizeAngle(shape.Angle + degrees);
                }
            }
        }

        public static void Move(DetailShape shape, double dx, double dy)
        {
            for (int i = 0; i < shape.Points.Count; i++)
            {
                shape.Points[i] = shape.Points[i].Offset(dx, dy);
            }
        }

        /// <summary>
        /// Mirrors shapes about the line through two points. A band keeps its thickness on the
        /// mirrored side, an insert flips its block, and a text keeps reading forward.
        /// </summary>
        public static void Mirror(IEnumerable<DetailShape> shapes, SketchPoint axisStart, SketchPoint axisEnd)
        {
            double length = axisStart.DistanceTo(axisEnd);
            if (length < Epsilon)
            {
                return;
            }
            double ux = (axisEnd.X - axisStart.X) / length, uy = (axisEnd.Y - axisStart.Y) / length;
            bool square = Math.Abs(ux) < Epsilon || Math.Abs(uy) < Epsilon;
            double axisAngle = Math.Atan2(-uy, ux) * 180 / Math.PI;
            foreach (DetailShape shape in shapes)
            {
                Map(shape, delegate(SketchPoint p)
                {
                    double along = (p.X - axisStart.X) * ux + (p.Y - axisStart.Y) * uy;
                    return new SketchPoint(2 * (axisStart.X + ux * along) - p.X, 2 * (axisStart.Y + uy * along) - p.Y);
                }, square);
                if (shape.Kind == DetailShapeKind.Band && shape.Side != DetailBandSide.Center)
                {
                    shape.Side = shape.Side == DetailBandSide.Left ? DetailBandSide.Right : DetailBandSide.Left;
                }
                else if (shape.Kind == DetailShapeKind.Insert)
                {
                    shape.Mirror = !shape.Mirror;
                    shape.Angle = NormalizeAngle(2 * axisAngle - shape.Angle + 180);
                }
                else if (shape.Kind == DetailShapeKind.Text)
                {
                    double angle = NormalizeAngle(2 * axisAngle - shape.Angle);
                    if (angle > 90 || angle <= -90)
                    {
                        angle = NormalizeAngle(angle + 180);
                    }
                    shape.Angle = angle;
                }
            }
        }

        /// <summary>
        /// Moves every point of a shape through a mapping. When the mapping does not keep boxes
        /// upright, a rectangle becomes a closed polyline of its mapped corners and an ellipse
        /// keeps its axes about its mapped centre.
        /// </summary>
        private static void Map(DetailShape shape, Func<SketchPoint, SketchPoint> map, bool keepsBoxes)
        {
            List<SketchPoint> points = shape.Points;
            if (!keepsBoxes && points.Count >= 2 && (shape.Kind == DetailShapeKind.Rectangle || shape.Kind == DetailShapeKind.Ellipse))
            {
                SketchBounds box = SketchBounds.FromPoints(points[0], points[1]);
                if (shape.Kind == DetailShapeKind.Rectangle)
                {
                    shape.Kind = DetailShapeKind.Polyline;
                    shape.Closed = true;
                    shape.Points = new List<SketchPoint>
                    {
                        map(new SketchPoint(box.Left, box.Top)), map(new SketchPoint(box.Right, box.Top)),
                        map(new SketchPoint(box.Right, box.Bottom)), map(new SketchPoint(box.Left, box.Bottom))
                    };
                }
                else
                {
                    SketchPoint center = map(box.Center);
                    points[0] = center.Offset(-box.Width / 2, -box.Height / 2);
                    points[1] = center.Offset(box.Width / 2, box.Height / 2);
                }
                return;
            }
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = map(points[i]);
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

        /// <summary>
        /// Distance from a point to the nearest segment of a polyline; a one-point polyline is a
        /// point, and an empty one is infinitely far.
        /// </summary>
        public static double DistanceToPolyline(IList<SketchPoint> polyline, SketchPoint point)
        {
            if (polyline.Count == 0)
            {
                return double.MaxValue;
            }
            if (polyline.Count == 1)
            {
                return point.DistanceTo(polyline[0]);
            }
            double best = double.MaxValue;
            for (int i = 1; i < polyline.Count; i++)
            {
                best = Math.Min(best, point.DistanceTo(Nearest(polyline[i - 1], polyline[i], point)));
            }
            return best;
        }

        /// <summary>The point of segment a-b nearest to a point.</summary>
        private static SketchPoint Nearest(SketchPoint a, SketchPoint b, SketchPoint point)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, length2 = dx * dx + dy * dy;
            if (length2 < Epsilon * Epsilon)
            {
                return a;
            }
            double t = Math.Max(0, Math.Min(1, ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / length2));
            return a.Offset(dx * t, dy * t);
        }

        /// <summary>Even-odd test of a point against a closed outline.</summary>
        public static bool IsInside(IList<SketchPoint> polygon, SketchPoint point)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                SketchPoint a = polygon[i], b = polygon[j];
                if ((a.Y > point.Y) != (b.Y > point.Y)
                    && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Where two segments cross, ends included; parallel segments never cross.
        /// </summary>
        public static bool IntersectSegments(SketchPoint a1, SketchPoint a2, SketchPoint b1, SketchPoint b2, out SketchPoint cross)
        {
            double t, u;
            cross = default(SketchPoint);
            if (!IntersectLines(a1, a2, b1, b2, out t, out u)
                || t < -Epsilon || t > 1 + Epsilon || u < -Epsilon || u > 1 + Epsilon)
            {
                return false;
            }
            cross = new SketchPoint(a1.X + (a2.X - a1.X) * t, a1.Y + (a2.Y - a1.Y) * t);
            return true;
        }

        /// <summary>
        /// Where the lines through a1-a2 and b1-b2 meet, as the share t of the way from a1 to a2
        /// and u from b1 to b2; false for parallel lines.
        /// </summary>
        private static bool IntersectLines(SketchPoint a1, SketchPoint a2, SketchPoint b1, SketchPoint b2, out double t, out double u)
        {
            double rx = a2.X - a1.X, ry = a2.Y - a1.Y, sx = b2.X - b1.X, sy = b2.Y - b1.Y;
            double denominator = rx * sy - ry * sx;
            t = u = 0;
            if (Math.Abs(denominator) < 1e-12 * Math.Max(1, Math.Sqrt((rx * rx + ry * ry) * (sx * sx + sy * sy))))
            {
                return false;
            }
            double qx = b1.X - a1.X, qy = b1.Y - a1.Y;
            t = (qx * sy - qy * sx) / denominator;
            u = (qx * ry - qy * rx) / denominator;
            return true;
        }

        /// <summary>
        /// The snap for a sheet point. The nearest of the ends, crossings, centres, middles and (while
        /// drawing from <paramref name="basePoint"/>) perpendicular feet within the tolerance wins;
        /// failing those, the nearest point on a line; then, while drawing, the alignment with an
        /// end or the base point across or down (a guide); then the grid when its step is above
        /// zero.
        /// </summary>
        public static DetailSnap Snap(IList<List<SketchPoint>> lines, IList<SketchPoint> centers, SketchPoint point,
            double tolerance, double grid, bool tracking, SketchPoint basePoint)
        {
            DetailSnap best = new DetailSnap { Point = point, Kind = DetailSnapKind.None };
            double bestDistance = double.MaxValue;
            List<SketchPoint[]> near = new List<SketchPoint[]>();
            if (lines != null)
            {
                foreach (List<SketchPoint> line in lines)
                {
                    for (int i = 0; i < line.Count; i++)
                    {
                        Consider(ref best, ref bestDistance, DetailSnapKind.End, line[i], point, tolerance);
                        if (i > 0 && point.DistanceTo(Nearest(line[i - 1], line[i], point)) <= tolerance)
                        {
                            near.Add(new[] { line[i - 1], line[i] });
                        }
                    }
                }
            }
            for (int i = 0; i < near.Count; i++)
            {
                for (int j = i + 1; j < near.Count; j++)
                {
                    SketchPoint cross;
                    if (IntersectSegments(near[i][0], near[i][1], near[j][0], near[j][1], out cross))
                    {
                        Consider(ref best, ref bestDistance, DetailSnapKind.Intersection, cross, point, tolerance);
                    }
                }
            }
            if (centers != null)
            {
                foreach (SketchPoint center in centers)
                {
                    Consider(ref best, ref bestDistance, DetailSnapKind.Center, center, point, tolerance);
                }
            }
            foreach (SketchPoint[] segment in near)
            {
                Consider(ref best, ref bestDistance, DetailSnapKind.Middle, Middle(segment[0], segment[1]), point, tolerance);
            }
            if (tracking)
            {
                foreach (SketchPoint[] segment in near)
                {
                    double t, u;
                    SketchPoint across = basePoint.Offset(segment[1].Y - segment[0].Y, segment[0].X - segment[1].X);
                    if (IntersectLines(segment[0], segment[1], basePoint, across, out t, out u) && t >= -Epsilon && t <= 1 + Epsilon)
                    {
                        SketchPoint foot = new SketchPoint(segment[0].X + (segment[1].X - segment[0].X) * t, segment[0].Y + (segment[1].Y - segment[0].Y) * t);
                        Consider(ref best, ref bestDistance, DetailSnapKind.Perpendicular, foot, point, tolerance);
                    }
                }
            }
            if (best.Kind != DetailSnapKind.None)
            {
                return best;
            }

            foreach (SketchPoint[] segment in near)
            {
                Consider(ref best, ref bestDistance, DetailSnapKind.Nearest, Nearest(segment[0], segment[1], point), point, tolerance);
            }
            if (best.Kind != DetailSnapKind.None)
            {
                return best;
            }

            if (tracking)
            {
                List<SketchPoint> anchors = new List<SketchPoint> { basePoint };
                if (lines != null)
                {
                    foreach (List<SketchPoint> line in lines)
                    {
                        anchors.AddRange(line);
                    }
                }
                double bestX = tolerance, bestY = tolerance;
                foreach (SketchPoint anchor in anchors)
                {
                    if (Math.Abs(anchor.X - point.X) <= bestX)
                    {
                        bestX = Math.Abs(anchor.X - point.X);
                        best.HasGuideX = true;
                        best.GuideX = anchor;
                    }
                    if (Math.Abs(anchor.Y - point.Y) <= bestY)
                    {
                        bestY = Math.Abs(anchor.Y - point.Y);
                        best.HasGuideY = true;
                        best.GuideY = anchor;
                    }
                }
                if (best.HasGuideX || best.HasGuideY)
                {
                    best.Kind = DetailSnapKind.Guide;
                    best.Point = new SketchPoint(best.HasGuideX ? best.GuideX.X : point.X, best.HasGuideY ? best.GuideY.Y : point.Y);
                    return best;
                }
            }

            if (grid > 0)
            {
                best.Kind = DetailSnapKind.Grid;
                best.Point = new SketchPoint(Math.Round(point.X / grid) * grid, Math.Round(point.Y / grid) * grid);
            }
            return best;
        }

        private static void Consider(ref DetailSnap best, ref double bestDistance, DetailSnapKind kind, SketchPoint candidate, SketchPoint point, double tolerance)
        {
            // Of equal distances the kind considered first (the stronger) stays.
            double distance = candidate.DistanceTo(point);
            if (distance <= tolerance && distance < bestDistance - Epsilon)
            {
                best.Kind = kind;
                best.Point = candidate;
                bestDistance = distance;
            }
        }

        /// <summary>
        /// Keeps the larger of the two moves from <paramref name="from"/>, so the result lies
        /// straight across or straight down from it.
        /// </summary>
        public static SketchPoint Ortho(SketchPoint from, SketchPoint to)
        {
            return SketchGeometry.Ortho(from, to);
        }

        /// <summary>Shapes drawn as one open chain of vertices.</summary>
        public static bool IsOpenPath(DetailShape shape)
        {
            switch (shape.Kind)
            {
                case DetailShapeKind.Line:
                case DetailShapeKind.BreakLine:
                case DetailShapeKind.Slope:
                case DetailShapeKind.Leader:
                case DetailShapeKind.Band:
                    return true;
                case DetailShapeKind.Polyline:
                    return !shape.Closed;
                default:
                    return false;
            }
        }

        /// <summary>The open chains that trim, extend, fillet and chamfer cut and lengthen.</summary>
        private static bool IsEditablePath(DetailShape shape)
        {
            return (shape.Kind == DetailShapeKind.Line || shape.Kind == DetailShapeKind.Polyline || shape.Kind == DetailShapeKind.Band)
                && IsOpenPath(shape) && shape.Points.Count >= 2;
        }

        /// <summary>
        /// A copy <paramref name="distance"/> away on the side of <paramref name="side"/>: a
        /// parallel line or chain, a rectangle or ellipse grown outward or shrunk inward, an arc on
        /// the same centre. Null when the shape cannot be offset or would vanish.
        /// </summary>
        public static DetailShape OffsetCopy(DetailShape shape, double distance, SketchPoint side)
        {
            List<SketchPoint> points = shape.Points;
            if (!(distance > 0) || points.Count < MinimumPoints(shape.Kind))
            {
                return null;
            }
            DetailShape copy = shape.Clone();
            switch (shape.Kind)
            {
                case DetailShapeKind.Line:
                case DetailShapeKind.BreakLine:
                case DetailShapeKind.Polyline:
                case DetailShapeKind.Band:
                {
                    bool closed = shape.Kind == DetailShapeKind.Polyline && shape.Closed;
                    int count = closed ? points.Count + 1 : points.Count;
                    SketchPoint a = points[0], b = points[1];
                    double nearest = double.MaxValue;
                    for (int i = 1; i < count; i++)
                    {
                        SketchPoint p = points[i - 1], q = points[i % points.Count];
                        double d = side.DistanceTo(Nearest(p, q, side));
                        if (p.DistanceTo(q) > Epsilon && d < nearest)
                        {
                            nearest = d;
                            a = p;
                            b = q;
                        }
                    }
                    SketchPoint left = LeftNormal(a, b);
                    bool onLeft = (side.X - a.X) * left.X + (side.Y - a.Y) * left.Y >= 0;
                    copy.Points = OffsetPolyline(points, onLeft ? distance : -distance, closed);
                    return copy.Points.Count >= 2 ? copy : null;
                }
                case DetailShapeKind.Rectangle:
                case DetailShapeKind.Ellipse:
                {
                    SketchBounds box = SketchBounds.FromPoints(points[0], points[1]);
                    SketchPoint c = box.Center;
                    double halfWidth = box.Width / 2, halfHeight = box.Height / 2;
                    bool inside = shape.Kind == DetailShapeKind.Rectangle
                        ? box.Contains(side)
                        : halfWidth > Epsilon && halfHeight > Epsilon
                            && Math.Pow((side.X - c.X) / halfWidth, 2) + Math.Pow((side.Y - c.Y) / halfHeight, 2) < 1;
                    double grow = inside ? -distance : distance;
                    if (halfWidth + grow <= Epsilon || halfHeight + grow <= Epsilon)
                    {
                        return null;
                    }
                    copy.Points = new List<SketchPoint>
                    {
                        new SketchPoint(c.X - halfWidth - grow, c.Y - halfHeight - grow),
                        new SketchPoint(c.X + halfWidth + grow, c.Y + halfHeight + grow)
                    };
                    return copy;
                }
                case DetailShapeKind.Arc:
                {
                    SketchArc arc = SketchGeometry.ArcThrough(points[0], points[1], points[2]);
                    if (!arc.IsValid)
                    {
                        return null;
                    }
                    double radius = side.DistanceTo(arc.Center) < arc.Radius ? arc.Radius - distance : arc.Radius + distance;
                    if (radius <= Epsilon)
                    {
                        return null;
                    }
                    double k = radius / arc.Radius;
                    for (int i = 0; i < copy.Points.Count; i++)
                    {
                        copy.Points[i] = new SketchPoint(arc.Center.X + (points[i].X - arc.Center.X) * k, arc.Center.Y + (points[i].Y - arc.Center.Y) * k);
                    }
                    return copy;
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Cuts the piece of an open chain between the boundary crossings on either side of the
        /// picked point and returns what is left (the pieces before and after). Null when nothing
        /// crosses it or it is not an open chain.
        /// </summary>
        public static List<DetailShape> Trim(DetailShape shape, SketchPoint pick, IList<List<SketchPoint>> boundaries)
        {
            if (!IsEditablePath(shape))
            {
                return null;
            }
            List<SketchPoint> points = shape.Points;
            double[] along = Lengths(points);
            double total = along[along.Length - 1];
            double picked = Project(points, along, pick);
            double before = double.NaN, after = double.NaN;
            foreach (double cut in Crossings(points, along, boundaries))
            {
                if (cut < picked - Epsilon && (double.IsNaN(before) || cut > before)) before = cut;
                if (cut > picked + Epsilon && (double.IsNaN(after) || cut < after)) after = cut;
            }
            if (double.IsNaN(before) && double.IsNaN(after))
            {
                return null;
            }
            List<DetailShape> pieces = new List<DetailShape>();
            if (!double.IsNaN(before) && before > Epsilon)
            {
                pieces.Add(Piece(shape, along, 0, before));
            }
            if (!double.IsNaN(after) && after < total - Epsilon)
            {
                pieces.Add(Piece(shape, along, after, total));
            }
            return pieces;
        }

        /// <summary>Running length along a chain at each vertex.</summary>
        private static double[] Lengths(IList<SketchPoint> points)
        {
            double[] along = new double[points.Count];
            for (int i = 1; i < points.Count; i++)
            {
                along[i] = along[i - 1] + points[i - 1].DistanceTo(points[i]);
            }
            return along;
        }

        /// <summary>The length along a chain of its point nearest to <paramref name="point"/>.</summary>
        private static double Project(IList<SketchPoint> points, double[] along, SketchPoint point)
        {
            double best = double.MaxValue, result = 0;
            for (int i = 1; i < points.Count; i++)
            {
                SketchPoint foot = Nearest(points[i - 1], points[i], point);
                double distance = foot.DistanceTo(point);
                if (distance < best)
                {
                    best = distance;
                    result = along[i - 1] + points[i - 1].DistanceTo(foot);
                }
            }
            return result;
        }

        /// <summary>The lengths along a chain where the boundary lines cross it.</summary>
        private static List<double> Crossings(IList<SketchPoint> points, double[] along, IList<List<SketchPoint>> boundaries)
        {
            List<double> cuts = new List<double>();
            if (boundaries == null)
            {
                return cuts;
            }
            for (int i = 1; i < points.Count; i++)
            {
                foreach (List<SketchPoint> boundary in boundaries)
                {
                    for (int j = 1; j < boundary.Count; j++)
                    {
                        SketchPoint cross;
                        if (IntersectSegments(points[i - 1], points[i], boundary[j - 1], boundary[j], out cross))
                        {
                            cuts.Add(along[i - 1] + points[i - 1].DistanceTo(cross));
                        }
                    }
                }
            }
            return cuts;
        }

        /// <summary>A copy of the shape holding the part of its chain between two lengths.</summary>
        private static DetailShape Piece(DetailShape shape, double[] along, double from, double to)
        {
            List<SketchPoint> points = shape.Points;
            List<SketchPoint> part = new List<SketchPoint> { PointAlong(points, along, from) };
            for (int i = 0; i < points.Count; i++)
            {
                if (along[i] > from + Epsilon && along[i] < to - Epsilon)
                {
                    part.Add(points[i]);
                }
            }
            part.Add(PointAlong(points, along, to));
            DetailShape piece = shape.Clone();
            piece.Points = part;
            return piece;
        }

        private static SketchPoint PointAlong(IList<SketchPoint> points, double[] along, double length)
        {
            for (int i = 1; i < points.Count; i++)
            {
                if (length <= along[i] + Epsilon || i == points.Count - 1)
                {
                    double span = along[i] - along[i - 1];
                    double t = span < Epsilon ? 0 : Math.Max(0, Math.Min(1, (length - along[i - 1]) / span));
                    return new SketchPoint(points[i - 1].X + (points[i].X - points[i - 1].X) * t, points[i - 1].Y + (points[i].Y - points[i - 1].Y) * t);
                }
            }
            return points[0];
        }

        /// <summary>
        /// Lengthens the end of an open chain nearer the picked point, along its end segment, to
        /// the first boundary line ahead of it. False when no boundary lies ahead.
        /// </summary>
        public static bool Extend(DetailShape shape, SketchPoint pick, IList<List<SketchPoint>> boundaries)
        {
            if (!IsEditablePath(shape) || boundaries == null)
            {
                return false;
            }
            List<SketchPoint> points = shape.Points;
            double[] along = Lengths(points);
            bool atStart = Project(points, along, pick) < along[along.Length - 1] / 2;
            int end = atStart ? 0 : points.Count - 1;
            int step = atStart ? 1 : -1;
            int inner = end + step;
            while (inner + step >= 0 && inner + step < points.Count && points[inner].DistanceTo(points[end]) < Epsilon)
            {
                inner += step;
            }
            double length = points[inner].DistanceTo(points[end]);
            if (length < Epsilon)
            {
                return false;
            }
            SketchPoint ahead = points[end].Offset((points[end].X - points[inner].X) / length, (points[end].Y - points[inner].Y) / length);
            double reach = double.MaxValue;
            foreach (List<SketchPoint> boundary in boundaries)
            {
                for (int j = 1; j < boundary.Count; j++)
                {
                    double t, u;
                    if (IntersectLines(points[end], ahead, boundary[j - 1], boundary[j], out t, out u)
                        && t > 1e-6 && u >= -Epsilon && u <= 1 + Epsilon && t < reach)
                    {
                        reach = t;
                    }
                }
            }
            if (reach == double.MaxValue)
            {
                return false;
            }
            points[end] = new SketchPoint(points[end].X + (ahead.X - points[end].X) * reach, points[end].Y + (ahead.Y - points[end].Y) * reach);
            return true;
        }

        /// <summary>
        /// One side of a corner between two chains: the end vertex that moves, the unit direction
        /// from the corner along the part that stays, and how long that part is.
        /// </summary>
        private struct Leg
        {
            public int Index;
            public double X, Y;
            public double Keep;
        }

        /// <summary>
        /// Works out the corner where the end segments of two open chains meet (their lines
        /// cross at <paramref name="corner"/>). A two-point line keeps the part on the picked side
        /// of the corner; a longer chain keeps its inner vertices.
        /// </summary>
        private static bool Corner(DetailShape first, SketchPoint firstPick, DetailShape second, SketchPoint secondPick,
            out Leg one, out Leg two, out SketchPoint corner)
        {
            one = two = default(Leg);
            corner = default(SketchPoint);
            if (!IsEditablePath(first) || !IsEditablePath(second) || ReferenceEquals(first, second))
            {
                return false;
            }
            int end1 = EndNearest(first.Points, firstPick), end2 = EndNearest(second.Points, secondPick);
            int inner1 = end1 == 0 ? 1 : end1 - 1, inner2 = end2 == 0 ? 1 : end2 - 1;
            double t, u;
            if (!IntersectLines(first.Points[end1], first.Points[inner1], second.Points[end2], second.Points[inner2], out t, out u))
            {
                return false;
            }
            SketchPoint a = first.Points[end1], b = first.Points[inner1];
            corner = new SketchPoint(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
            return MakeLeg(first.Points, end1, inner1, firstPick, corner, out one)
                && MakeLeg(second.Points, end2, inner2, secondPick, corner, out two);
        }

        /// <summary>The end (first or last vertex) whose end segment lies nearer the picked point.</summary>
        private static int EndNearest(List<SketchPoint> points, SketchPoint pick)
        {
            int last = points.Count - 1;
            double toFirst = pick.DistanceTo(Nearest(points[0], points[1], pick));
            double toLast = pick.DistanceTo(Nearest(points[last - 1], points[last], pick));
            return toFirst <= toLast ? 0 : last;
        }

        private static bool MakeLeg(List<SketchPoint> points, int end, int inner, SketchPoint pick, SketchPoint corner, out Leg leg)
        {
            leg = default(Leg);
            SketchPoint a = points[end], b = points[inner];
            double length = a.DistanceTo(b);
            if (length < Epsilon)
            {
                return false;
            }
            double ux = (b.X - a.X) / length, uy = (b.Y - a.Y) / length;
            // The side kept: the picked side for a single segment, the inner vertices otherwise.
            SketchPoint toward = points.Count == 2 ? pick : b;
            double side = (toward.X - corner.X) * ux + (toward.Y - corner.Y) * uy;
            if (Math.Abs(side) < Epsilon && points.Count == 2)
            {
                side = Math.Abs((a.X - corner.X) * ux + (a.Y - corner.Y) * uy) > Math.Abs((b.X - corner.X) * ux + (b.Y - corner.Y) * uy)
                    ? -1 : 1;
            }
            if (Math.Abs(side) < Epsilon)
            {
                return false;
            }
            if (side < 0)
            {
                ux = -ux;
                uy = -uy;
            }
            int index = end;
            if (points.Count == 2)
            {
                // Of a single segment the end nearer the corner (or behind it) moves.
                double atA = (a.X - corner.X) * ux + (a.Y - corner.Y) * uy;
                double atB = (b.X - corner.X) * ux + (b.Y - corner.Y) * uy;
                index = atA <= atB ? end : inner;
            }
            int kept = index == end ? inner : end;
            leg = new Leg { Index = index, X = ux, Y = uy, Keep = (points[kept].X - corner.X) * ux + (points[kept].Y - corner.Y) * uy };
            return leg.Keep > Epsilon;
        }

        /// <summary>
        /// Rounds the corner where two open chains meet with an arc of the radius: both ends are
        /// cut back (or lengthened) to the arc, which is returned in <paramref name="added"/>.
        /// A radius of 0 only brings both ends to the corner. False when the chains are parallel or
        /// too short for the radius.
        /// </summary>
        public static bool Fillet(DetailShape first, SketchPoint firstPick, DetailShape second, SketchPoint secondPick,
            double radius, out DetailShape added)
        {
            added = null;
            Leg one, two;
            SketchPoint corner;
            if (!(radius >= 0) || !Corner(first, firstPick, second, secondPick, out one, out two, out corner))
            {
                return false;
            }
            if (radius < Epsilon)
            {
                return Join(first, one, second, two, corner, 0, 0);
            }
            double cos = Math.Max(-1, Math.Min(1, one.X * two.X + one.Y * two.Y));
            double half = Math.Acos(cos) / 2;
            if (half < 1e-6 || half > Math.PI / 2 - 1e-6)
            {
                return false;
            }
            double tangent = radius / Math.Tan(half);
            if (tangent >= one.Keep || tangent >= two.Keep)
            {
                return false;
            }
            double bx = one.X + two.X, by = one.Y + two.Y, bisector = Math.Sqrt(bx * bx + by * by);
            double apex = radius / Math.Sin(half) - radius;
            SketchPoint start = corner.Offset(one.X * tangent, one.Y * tangent);
            SketchPoint end = corner.Offset(two.X * tangent, two.Y * tangent);
            Join(first, one, second, two, corner, tangent, tangent);
            added = Connector(first, DetailShapeKind.Arc, start, corner.Offset(bx / bisector * apex, by / bisector * apex), end);
            return true;
        }

        /// <summary>
        /// Cuts the corner where two open chains meet with a straight line, the given distances
        /// back from the corner along each; both 0 only bring the ends to the corner.
        /// </summary>
        public static bool Chamfer(DetailShape first, SketchPoint firstPick, DetailShape second, SketchPoint secondPick,
            double firstDistance, double secondDistance, out DetailShape added)
        {
            added = null;
            Leg one, two;
            SketchPoint corner;
            if (!(firstDistance >= 0) || !(secondDistance >= 0)
                || !Corner(first, firstPick, second, secondPick, out one, out two, out corner)
                || firstDistance >= one.Keep || secondDistance >= two.Keep)
            {
                return false;
            }
            Join(first, one, second, two, corner, firstDistance, secondDistance);
            if (firstDistance > Epsilon || secondDistance > Epsilon)
            {
                added = Connector(first, DetailShapeKind.Line,
                    corner.Offset(one.X * firstDistance, one.Y * firstDistance),
                    corner.Offset(two.X * secondDistance, two.Y * secondDistance));
            }
            return true;
        }

        private static bool Join(DetailShape first, Leg one, DetailShape second, Leg two, SketchPoint corner, double firstDistance, double secondDistance)
        {
            first.Points[one.Index] = corner.Offset(one.X * firstDistance, one.Y * firstDistance);
            second.Points[two.Index] = corner.Offset(two.X * secondDistance, two.Y * secondDistance);
            return true;
        }

        /// <summary>A new line or arc in the style and layer of the first chain.</summary>
        private static DetailShape Connector(DetailShape style, DetailShapeKind kind, params SketchPoint[] points)
        {
            return new DetailShape
            {
                Kind = kind, Layer = style.Layer, Stroke = style.Stroke, Weight = style.Weight, Dash = style.Dash,
                Points = new List<SketchPoint>(points)
            };
        }

        /// <summary>
        /// A new band laid on the far edge of a band, on the same side (a centred band gets it on
        /// its left), with the given material and thickness (0 keeps the thickness of the band
        /// below).
        /// </summary>
        public static DetailShape StackOn(DetailShape band, string material, double thickness)
        {
            DetailShape added = band.Clone();
            List<SketchPoint> far = BandFarEdge(band);
            if (far.Count >= 2)
            {
                added.Points = far;
            }
            added.Side = band.Side == DetailBandSide.Center ? DetailBandSide.Left : band.Side;
            if (thickness > 0)
            {
                added.Thickness = thickness;
            }
            if (!string.IsNullOrEmpty(material))
            {
                added.Material = material;
            }
            return added;
        }

        /// <summary>
        /// The next point from typed text: "120&lt;30" is 120 long at 30° (counter-clockwise from
        /// the right), "50;20" is 50 across and 20 up, and a plain "120" is 120 toward
        /// <paramref name="toward"/> (to the right when it is the last point itself). A leading
        /// "@" is allowed; decimals take a comma or a point.
        /// </summary>
        public static bool ParseInput(string text, SketchPoint last, SketchPoint toward, out SketchPoint point)
        {
            point = last;
            string value = (text ?? string.Empty).Trim().TrimStart('@').Replace(',', '.');
            double a, b;
            int angle = value.IndexOf('<');
            int offset = value.IndexOf(';');
            if (angle >= 0)
            {
                if (!Number(value.Substring(0, angle), out a) || !Number(value.Substring(angle + 1), out b))
                {
                    return false;
                }
                double radians = b * Math.PI / 180;
                point = last.Offset(a * Math.Cos(radians), -a * Math.Sin(radians));
                return true;
            }
            if (offset >= 0)
            {
                if (!Number(value.Substring(0, offset), out a) || !Number(value.Substring(offset + 1), out b))
                {
                    return false;
                }
                point = last.Offset(a, -b);
                return true;
            }
            if (!Number(value, out a))
            {
                return false;
            }
            double length = last.DistanceTo(toward);
            point = length < Epsilon
                ? last.Offset(a, 0)
                : last.Offset((toward.X - last.X) / length * a, (toward.Y - last.Y) / length * a);
            return true;
        }

        private static bool Number(string text, out double value)
        {
            return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
