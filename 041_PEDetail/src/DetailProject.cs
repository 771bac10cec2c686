/*
 * Holds the drawing's data model: shapes, materials, layers, blocks, views, the sheet and the
 * legend, written to XML by XmlSerializer mostly as attributes. A shape's point list travels as
 * one text attribute through SketchText. DetailSizes reads a shape's defining quantities from its
 * points with Of, each tied to an anchor point. It writes a changed quantity back into the same
 * point list with Set. Its parsers turn typed text into sizes and radii. Set edits the shape in
 * place and rebuilds nothing else, so anything derived from the old points must be worked out
 * again afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using PEActs;

namespace PEDetail
{
    /// <summary>
    /// One quantity that describes a shape - a length, an angle, a diameter.
    /// Angle is in degrees.
    /// </summary>
    public sealed class DetailSize
    {
        /// <summary>
        /// Which quantity this is; it picks both the label in Name and the symbol in Prefix.
        /// </summary>
        public DetailSizeKind Kind;
        /// <summary>
        /// Zero-based segment number, used only by Segment sizes; Name shows it plus one, so Index
        /// 0 reads as segment 1, and Set takes it back unchanged as the segment to edit.
        /// </summary>
        public int Index;
        /// <summary>
        /// The quantity as measured by Of: a distance in drawing units, or degrees for an angle.
        /// </summary>
        public double Value;
        /// <summary>
        /// The point Of ties the value to, such as a segment's midpoint or the middle of a
        /// rectangle's bottom edge.
        /// </summary>
        public SketchPoint Anchor;

        /// <summary>
        /// Label for the kind; Segment labels are numbered from Index + 1, and the default branch
        /// covers Thickness and any kind not listed.
        /// </summary>
        public string Name
        {
            get
            {
                switch (Kind)
                {
                    case DetailSizeKind.Length: return "Дължина";
                    case DetailSizeKind.Angle: return "Ъгъл, °";
                    case DetailSizeKind.Segment: return "Отсечка " + (Index + 1);
                    case DetailSizeKind.Width: return "Ширина";
                    case DetailSizeKind.Height: return "Височина";
                    case DetailSizeKind.Diameter: return "Диаметър";
                    case DetailSizeKind.Radius: return "Радиус";
                    default: return "Дебелина";
                }
            }
        }

        /// <summary>The symbol drawn in front of the value.</summary>
        public string Prefix
        {
            // Length, Segment, Width and Height get no symbol and show the bare number.
            get
            {
                switch (Kind)
                {
                    case DetailSizeKind.Diameter: return "ø";
                    case DetailSizeKind.Radius: return "R";
                    case DetailSizeKind.Angle: return "∠";
                    case DetailSizeKind.Thickness: return "↕";
                    default: return string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Reads and sets a shape's defining numbers - a line's length and angle,
    /// a rectangle's width and height, an arc's radius, a band's thickness.
    /// </summary>
    public static class DetailSizes
    {
        /// <summary>
        /// Beyond this a path's segments are left out of the list - listing every
        /// 'Отсечка' of a long path would make the list useless.
        /// </summary>
        public const int MaximumSegments = 12;

        /// <summary>
        /// Plain midpoint of two points, used both for anchors and for the arc's chord centre.
        /// </summary>
        private static SketchPoint Middle(SketchPoint a, SketchPoint b)
        {
            return new SketchPoint((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }

        /// <summary>
        /// These kinds use only their first two points, and those points are what Of measures and
        /// Set changes.
        /// </summary>
        private static bool IsTwoPointLine(DetailShape shape)
        {
            return shape.Kind == DetailShapeKind.Line || shape.Kind == DetailShapeKind.BreakLine
                || shape.Kind == DetailShapeKind.Slope;
        }

        /// <summary>
        /// Polylines and bands share the per-segment handling; a band also carries a thickness.
        /// </summary>
        private static bool IsPath(DetailShape shape)
        {
            return shape.Kind == DetailShapeKind.Polyline || shape.Kind == DetailShapeKind.Band;
        }

        /// <summary>Every size this shape can be described by.</summary>
        public static List<DetailSize> Of(DetailShape shape)
        {
            List<DetailSize> sizes = new List<DetailSize>();
            List<SketchPoint> points = shape.Points;
            // A shape with too few points for its kind yields an empty list rather than failing on
            // a missing index.
            if (points.Count < DetailGeometry.MinimumPoints(shape.Kind))
                return sizes;

            // BreakLine and Slope report only a length; only a plain Line also reports an angle.
            if (IsTwoPointLine(shape))
            {
                double dx = points[1].X - points[0].X, dy = points[1].Y - points[0].Y;
                sizes.Add(new DetailSize { Kind = DetailSizeKind.Length,
                    Value = points[0].DistanceTo(points[1]), Anchor = Middle(points[0], points[1]) });
                // Atan2 takes -dy because y grows downward, so angles read counter-clockwise: from
                // (0,0) to (10,-10), dx = 10 and dy = -10 give Atan2(10, 10) = 45°.
                if (shape.Kind == DetailShapeKind.Line)
                    sizes.Add(new DetailSize { Kind = DetailSizeKind.Angle,
                        Value = NormalizeAngle(Math.Atan2(-dy, dx) * 180 / Math.PI), Anchor = points[0] });
                return sizes;
            }

            if (IsPath(shape))
            {
                // Segments are listed only up to the limit: 13 points give 12 segments, all
                // listed, while 14 points list none. A two-point path reports its one segment as
                // Length with Index 0, which Set accepts the same way as Segment.
                if (points.Count - 1 <= MaximumSegments)
                    for (int i = 1; i < points.Count; i++)
                        sizes.Add(new DetailSize { Kind = points.Count == 2 ? DetailSizeKind.Length : DetailSizeKind.Segment,
                            Index = i - 1, Value = points[i - 1].DistanceTo(points[i]),
                            Anchor = Middle(points[i - 1], points[i]) });
                if (shape.Kind == DetailShapeKind.Band)
                {
                    // The thickness is anchored halfway between the drawn start and the far edge's
                    // first point; a centred band, or one with no far edge, anchors at its start.
                    List<SketchPoint> far = DetailGeometry.BandFarEdge(shape);
                    SketchPoint anchor = far.Count > 0 && shape.Side != DetailBandSide.Center
                        ? Middle(points[0], far[0]) : points[0];
                    sizes.Add(new DetailSize { Kind = DetailSizeKind.Thickness, Value = shape.Thickness, Anchor = anchor });
                }
                return sizes;
            }

            switch (shape.Kind)
            {
                // Corner order does not matter because FromPoints builds the bounds from either
                // diagonal; width sits on the bottom edge's midpoint and height on the right
                // edge's midpoint.
                case DetailShapeKind.Rectangle:
                    SketchBounds rect = SketchBounds.FromPoints(points[0], points[1]);
                    sizes.Add(new DetailSize { Kind = DetailSizeKind.Width, Value = rect.Width, Anchor = new SketchPoint(rect.Center.X, rect.Bottom) });
                    sizes.Add(new DetailSize { Kind = DetailSizeKind.Height, Value = rect.Height, Anchor = new SketchPoint(rect.Right, rect.Center.Y) });
                    break;
                case DetailShapeKind.Ellipse:
                    SketchBounds box = SketchBounds.FromPoints(points[0], points[1]);
                    // Width and height within 1e-6 of each other count as a circle and give one
                    // Diameter in place of Width and Height.
                    if (Math.Abs(box.Width - box.Height) < 1e-6)
                        sizes.Add(new DetailSize { Kind = DetailSizeKind.Diameter, Value = box.Width, Anchor = box.Center });
                    else
                    {
                        sizes.Add(new DetailSize { Kind = DetailSizeKind.Width, Value = box.Width, Anchor = new SketchPoint(box.Center.X, box.Bottom) });
                        sizes.Add(new DetailSize { Kind = DetailSizeKind.Height, Value = box.Height, Anchor = new SketchPoint(box.Right, box.Center.Y) });
                    }
                    break;
                // The radius comes from the circle through start, middle and end; three points in
                // a line give an invalid arc and no size at all.
                case DetailShapeKind.Arc:
                    SketchArc arc = SketchGeometry.ArcThrough(points[0], points[1], points[2]);
                    if (arc.IsValid)
                        sizes.Add(new DetailSize { Kind = DetailSizeKind.Radius, Value = arc.Radius, Anchor = points[1] });
                    break;
            }
            return sizes;
        }

        /// <summary>
        /// Brings any angle into (-180, 180]: 270 becomes -90 and -180 becomes 180. Rounding to 4
        /// places drops floating noise, and adding 0 turns a negative zero into plain 0.
        /// </summary>
        private static double NormalizeAngle(double degrees)
        {
            degrees %= 360;
            if (degrees > 180) degrees -= 360;
            if (degrees <= -180) degrees += 360;
            return Math.Round(degrees, 4) + 0;
        }

        /// <summary>
        /// Sets one size. A segment's length keeps its start and moves its end, and
        /// every point after it, along the same direction; an angle keeps the length
        /// and turns the line about its start; a rectangle keeps its left and bottom
        /// edges; an ellipse grows about its centre; an arc keeps its ends and moves
        /// its middle point. Returns false when the shape cannot take the value - a
        /// degenerate shape, or a quantity that does not belong to this kind.
        /// </summary>
        public static bool Set(DetailShape shape, DetailSizeKind kind, int index, double value)
        {
            List<SketchPoint> points = shape.Points;
            // NaN and infinities are refused for every kind before anything is touched, so the
            // shape stays unchanged on bad input.
            if (points.Count < DetailGeometry.MinimumPoints(shape.Kind) || double.IsNaN(value) || double.IsInfinity(value))
                return false;

            // Angles are handled before the positive-value check because 0 and negative degrees
            // are valid here.
            if (kind == DetailSizeKind.Angle)
            {
                if (shape.Kind != DetailShapeKind.Line)
                    return false;
                double length = points[0].DistanceTo(points[1]);
                double radians = value * Math.PI / 180;
                // Mirrors the reading in Of: y is subtracted, so 90° points the end straight up
                // the screen from the start, at the same distance.
                points[1] = new SketchPoint(points[0].X + length * Math.Cos(radians), points[0].Y - length * Math.Sin(radians));
                return true;
            }

            // Every remaining quantity is a length, so zero or negative values are refused.
            if (!(value > 0))
                return false;

            if (kind == DetailSizeKind.Thickness)
            {
                if (shape.Kind != DetailShapeKind.Band)
                    return false;
                shape.Thickness = value;
                return true;
            }

            if (kind == DetailSizeKind.Length || kind == DetailSizeKind.Segment)
            {
                if (!IsTwoPointLine(shape) && !IsPath(shape))
                    return false;
                // The index must name an existing segment: with 3 points only 0 and 1 are
                // accepted.
                if (index < 0 || index + 1 >= points.Count)
                    return false;
                SketchPoint a = points[index], b = points[index + 1];
                double current = a.DistanceTo(b);
                // A zero-length segment has no direction to stretch along, so it cannot be given a
                // length.
                if (current < 1e-9)
                    return false;
                // Keep the segment's start where it was; slide its end, and every
                // point after it, along the segment's line.
                double ux = (b.X - a.X) / current, uy = (b.Y - a.Y) / current;
                // The same offset is added to the end and every later point, so the rest of the
                // path moves rigidly. For example, segment (0,0) to (3,4) has length 5 and unit
                // direction (0.6, 0.8); setting 10 shifts everything after the start by (3, 4),
                // putting the end at (6, 8).
                double shiftX = ux * (value - current), shiftY = uy * (value - current);
                for (int i = index + 1; i < points.Count; i++)
                    points[i] = points[i].Offset(shiftX, shiftY);
                return true;
            }

            switch (shape.Kind)
            {
                case DetailShapeKind.Rectangle:
                    SketchBounds rect = SketchBounds.FromPoints(points[0], points[1]);
                    // Top is the smaller y, so subtracting from Bottom keeps the bottom edge in
                    // place; the left edge stays because only Right moves.
                    if (kind == DetailSizeKind.Width)
                        rect.Right = rect.Left + value;
                    else if (kind == DetailSizeKind.Height)
                        rect.Top = rect.Bottom - value;
                    else
                        return false;
                    // The two corners are rewritten as top-left then bottom-right, whatever order
                    // they were drawn in.
                    points[0] = new SketchPoint(rect.Left, rect.Top);
                    points[1] = new SketchPoint(rect.Right, rect.Bottom);
                    return true;
                case DetailShapeKind.Ellipse:
                    SketchBounds ellipse = SketchBounds.FromPoints(points[0], points[1]);
                    SketchPoint center = ellipse.Center;
                    double halfWidth = ellipse.Width / 2, halfHeight = ellipse.Height / 2;
                    // Diameter makes the ellipse a circle of that size about the same centre;
                    // Width or Height changes one axis and keeps the other.
                    if (kind == DetailSizeKind.Diameter)
                        halfWidth = halfHeight = value / 2;
                    else if (kind == DetailSizeKind.Width)
                        halfWidth = value / 2;
                    else if (kind == DetailSizeKind.Height)
                        halfHeight = value / 2;
                    else
                        return false;
                    // As with the rectangle, the corners come back in min/max order.
                    points[0] = new SketchPoint(center.X - halfWidth, center.Y - halfHeight);
                    points[1] = new SketchPoint(center.X + halfWidth, center.Y + halfHeight);
                    return true;
                case DetailShapeKind.Arc:
                    if (kind != DetailSizeKind.Radius)
                        return false;
                    SketchArc current = SketchGeometry.ArcThrough(points[0], points[1], points[2]);
                    double chord = points[0].DistanceTo(points[2]);
                    // A radius below half the chord cannot reach both ends; the 1e-9 allowance
                    // lets exactly half, a semicircle, through.
                    if (!current.IsValid || chord < 1e-9 || value < chord / 2 - 1e-9)
                        return false;
                    // Keep both ends and move the middle point along the chord's
                    // normal, on the side it is already on.
                    SketchPoint chordMiddle = Middle(points[0], points[2]);
                    double alongX = (points[2].X - points[0].X) / chord;
                    // (sideX, sideY) is the chord direction turned a quarter turn, a unit normal
                    // to the chord.
                    double sideX = -((points[2].Y - points[0].Y) / chord), sideY = alongX;
                    // The sign of the middle point's offset along that normal tells which side of
                    // the chord the arc bulges to; the normal is flipped to point that way.
                    double onSide = (points[1].X - chordMiddle.X) * sideX + (points[1].Y - chordMiddle.Y) * sideY;
                    if (onSide < 0)
                    {
                        sideX = -sideX;
                        sideY = -sideY;
                    }
                    // Distance from the chord's midpoint to the circle's centre for the new
                    // radius, by Pythagoras on the half-chord.
                    double drop = Math.Sqrt(Math.Max(0, value * value - chord * chord / 4));
                    // The middle point sits at radius minus that distance for an arc under half a
                    // turn, or radius plus it for a larger arc, so the arc keeps the kind it had.
                    // Chord 24 with radius 13 gives a drop of 5 and a middle point 8 from the
                    // chord; chord 10 with radius 5 gives a drop of 0 and a semicircle.
                    double middleDistance = Math.Abs(current.SweepAngle) > Math.PI ? value + drop : value - drop;
                    points[1] = new SketchPoint(chordMiddle.X + sideX * middleDistance, chordMiddle.Y + sideY * middleDistance);
                    return true;
            }
            return false;
        }

        // -------------------------------------------------------- size parsing

        private static bool ParseNumber(string text, out double value)
        {
            // A decimal comma is treated as a point, so "2,5" and "2.5" both give 2.5 whatever the
            // machine's culture; null reads as empty and fails.
            return double.TryParse((text ?? string.Empty).Trim().Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>'300 x 120', '300х120', '300 × 120' or a plain '300' (a square).</summary>
        public static bool ParseSize(string text, out double width, out double height)
        {
            width = height = 0;
            text = (text ?? string.Empty).Trim();
            // Empty text and text holding ';' or '<' are refused outright.
            if (text.Length == 0 || text.IndexOf(';') >= 0 || text.IndexOf('<') >= 0)
                return false;
            // Latin and Cyrillic x in both cases, the multiplication sign and '*' all separate
            // width from height; each part is trimmed later by ParseNumber.
            string[] parts = text.Split(new[] { 'x', 'X', 'х', 'Х', '×', '*' }, StringSplitOptions.RemoveEmptyEntries);
            // A single number gives a square, so "300" yields 300 by 300.
            if (parts.Length == 1 && ParseNumber(parts[0], out width))
            {
                height = width;
                return width > 0;
            }
            // Exactly two positive numbers are needed: "300x120x5" or "300x-1" fail.
            return parts.Length == 2 && ParseNumber(parts[0], out width) && ParseNumber(parts[1], out height)
                && width > 0 && height > 0;
        }

        /// <summary>'200' is a radius; 'd400', 'ø400' or 'д400' is a diameter, halved to the radius.</summary>
        public static bool ParseRadius(string text, out double radius)
        {
            radius = 0;
            text = (text ?? string.Empty).Trim();
            if (text.Length == 0)
                return false;
            // The first letter is lower-cased first, so 'D', 'Ø' and 'Д' mark a diameter too.
            char first = char.ToLowerInvariant(text[0]);
            bool isDiameter = first == 'd' || first == 'ø' || first == 'д';
            // With a marker, the number is read from the rest of the text, so a lone "d" fails;
            // zero and negative results are refused.
            if (!ParseNumber(isDiameter ? text.Substring(1) : text, out radius) || !(radius > 0))
                return false;
            // A diameter is halved, so "d400" gives a radius of 200.
            if (isDiameter)
                radius /= 2;
            return true;
        }
    }

    /// <summary>One drawing element. Which fields apply depends on Kind.</summary>
    public sealed class DetailShape
    {
        /// <summary>
        /// Backing list for both Points and PointsText; it is never null.
        /// </summary>
        private List<SketchPoint> _points = new List<SketchPoint>();

        /// <summary>
        /// These starting values match the DefaultValue attributes below. XmlSerializer leaves out
        /// attributes equal to their DefaultValue when writing and leaves missing ones at the
        /// constructor's value when reading, so a change to one must be made in the other too.
        /// </summary>
        public DetailShape()
        {
            Layer = string.Empty;
            Material = string.Empty;
            Block = string.Empty;
            Stroke = "#111111";
            Weight = 0.25;
            Fill = string.Empty;
            Text = string.Empty;
            Prefix = string.Empty;
            Size = 2.5;
            Factor = 1;
        }

        [XmlAttribute] public DetailShapeKind Kind { get; set; }

        /// <summary>
        /// The whole point list is stored as one attribute; setting it replaces the list, so a
        /// reference taken earlier from Points no longer follows the shape.
        /// </summary>
        [XmlAttribute("Points")]
        public string PointsText
        {
            get { return SketchText.Points(_points); }
            set { _points = SketchText.ParsePoints(value); }
        }

        /// <summary>
        /// Setting null gives an empty list, so code such as DetailSizes can index Count without a
        /// null check.
        /// </summary>
        [XmlIgnore] public List<SketchPoint> Points { get { return _points; } set { _points = value ?? new List<SketchPoint>(); } }

        [XmlAttribute, DefaultValue("")]
        public string Layer { get; set; }
        [XmlAttribute, DefaultValue(0)]
        public int Group { get; set; }

        [XmlAttribute, DefaultValue("")]
        public string Material { get; set; }

        [XmlAttribute, DefaultValue("#111111")]
        public string Stroke { get; set; }
        [XmlAttribute, DefaultValue(0.25)]
        public double Weight { get; set; }
        [XmlAttribute, DefaultValue(SketchDash.Solid)]
        public SketchDash Dash { get; set; }

        [XmlAttribute, DefaultValue("")]
        public string Fill { get; set; }
        [XmlAttribute, DefaultValue(DetailPattern.None)]
        public DetailPattern Pattern { get; set; }

        [XmlAttribute, DefaultValue(false)] public bool Closed { get; set; }
        [XmlAttribute, DefaultValue(false)] public bool StartArrow { get; set; }
        [XmlAttribute, DefaultValue(false)] public bool EndArrow { get; set; }

        /// <summary>A band: its thickness.</summary>
        [XmlAttribute, DefaultValue(0d)]
        public double Thickness { get; set; }
        /// <summary>A band: which side of its drawn line the thickness lies on.</summary>
        [XmlAttribute, DefaultValue(DetailBandSide.Left)]
        public DetailBandSide Side { get; set; }

        [XmlAttribute, DefaultValue("")]
        public string Text { get; set; }
        [XmlAttribute, DefaultValue("")]
        public string Prefix { get; set; }
        /// <summary>The text height.</summary>
        [XmlAttribute, DefaultValue(2.5)]
        public double Size { get; set; }
        [XmlAttribute, DefaultValue(0d)]
        public double Angle { get; set; }
        [XmlAttribute, DefaultValue(SketchTextAlign.Left)]
        public SketchTextAlign Align { get; set; }
        [XmlAttribute, DefaultValue(false)]
        public bool Bold { get; set; }
        [XmlAttribute, DefaultValue(0d)]
        public double Width { get; set; }

        [XmlAttribute, DefaultValue("")]
        public string Block { get; set; }
        [XmlAttribute, DefaultValue(1d)]
        public double Factor { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool Aligned { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool Mirror { get; set; }

        public DetailShape Clone()
        {
            // The member-wise copy already carries every string, number and enum.
            DetailShape copy = (DetailShape)MemberwiseClone();
            // The points get a new list, so Set replacing points in the copy leaves the original's
            // list as it was.
            copy._points = new List<SketchPoint>(_points);
            return copy;
        }

        /// <summary>
        /// Slope is not counted here, though DetailSizes measures it as a two-point line; Insert
        /// is.
        /// </summary>
        [XmlIgnore] public bool IsGeometry { get { return Kind == DetailShapeKind.Line || Kind == DetailShapeKind.Polyline || Kind == DetailShapeKind.Rectangle || Kind == DetailShapeKind.Ellipse || Kind == DetailShapeKind.Arc || Kind == DetailShapeKind.Band || Kind == DetailShapeKind.BreakLine || Kind == DetailShapeKind.Insert; } }

        /// <summary>A rectangle, an ellipse, a band, or a closed polyline of at least three points.</summary>
        [XmlIgnore]
        public bool IsClosedContour
        {
            get
            {
                return Kind == DetailShapeKind.Rectangle || Kind == DetailShapeKind.Ellipse
                    || Kind == DetailShapeKind.Band
                    || (Kind == DetailShapeKind.Polyline && Closed && _points.Count >= 3);
            }
        }
        /// <summary>
        /// Slope is the only kind in both this set and the two-point lines DetailSizes measures.
        /// </summary>
        [XmlIgnore] public bool HasText { get { return Kind == DetailShapeKind.Text || Kind == DetailShapeKind.TextBlock || Kind == DetailShapeKind.Dimension || Kind == DetailShapeKind.Level || Kind == DetailShapeKind.Leader || Kind == DetailShapeKind.Position || Kind == DetailShapeKind.Slope; } }
    }

    /// <summary>A material with the fill and pattern it is drawn with.</summary>
    public sealed class DetailMaterial
    {
        /// <summary>
        /// As with DetailShape, these defaults mirror the DefaultValue attributes so that unchanged
        /// values are left out of the XML and restored on reading.
        /// </summary>
        public DetailMaterial()
        {
            Id = string.Empty;
            Category = string.Empty;
            Name = string.Empty;
            Description = string.Empty;
            Fill = string.Empty;
            PatternColor = string.Empty;
            Stroke = "#111111";
            Weight = 0.25;
            PatternScale = 1;
        }

        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute, DefaultValue("")] public string Category { get; set; }
        /// <summary>0 = unnumbered.</summary>
        [XmlAttribute, DefaultValue(0)] public int Number { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute, DefaultValue("")] public string Description { get; set; }

        /// <summary>The colour the material's swatch is filled with.</summary>
        [XmlAttribute, DefaultValue("")] public string Fill { get; set; }
        /// <summary>The swatch's hatch.</summary>
        [XmlAttribute, DefaultValue(DetailPattern.None)] public DetailPattern Pattern { get; set; }
        /// <summary>The hatch's colour.</summary>
        [XmlAttribute, DefaultValue("")] public string PatternColor { get; set; }
        [XmlAttribute, DefaultValue(1d)] public double PatternScale { get; set; }

        [XmlAttribute, DefaultValue("#111111")] public string Stroke { get; set; }
        [XmlAttribute, DefaultValue(0.25)] public double Weight { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double Thickness { get; set; }

        /// <summary>
        /// Falls back to Name when there is no description.
        /// </summary>
        [XmlIgnore] public string LegendText { get { return string.IsNullOrEmpty(Description) ? Name : Description; } }
        /// <summary>
        /// A material needs a fill colour or a hatch for a swatch; a stroke alone does not count.
        /// </summary>
        [XmlIgnore] public bool HasSwatch { get { return !string.IsNullOrEmpty(Fill) || Pattern != DetailPattern.None; } }

        /// <summary>
        /// Every property is a string, number or enum, so the member-wise copy has nothing to share
        /// with the original.
        /// </summary>
        public DetailMaterial Clone() { return (DetailMaterial)MemberwiseClone(); }
    }

    /// <summary>
    /// A named layer; new layers start visible and printed, matching their DefaultValue attributes.
    /// </summary>
    public sealed class DetailLayer
    {
        public DetailLayer() { Id = string.Empty; Name = string.Empty; Visible = true; Print = true; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute, DefaultValue(true)] public bool Visible { get; set; }
        [XmlAttribute, DefaultValue(false)] public bool Locked { get; set; }
        [XmlAttribute, DefaultValue(true)] public bool Print { get; set; }
    }

    /// <summary>A reusable group of shapes, stored once and placed by other shapes.</summary>
    public sealed class DetailBlock
    {
        public DetailBlock() { Id = string.Empty; Name = string.Empty; Shapes = new List<DetailShape>(); }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// XmlElement on the list writes each shape as a Shape element directly inside the block,
        /// with no wrapping list element.
        /// </summary>
        [XmlElement("Shape")] public List<DetailShape> Shapes { get; set; }
    }

    /// <summary>A view - a detail drawn at its own 1:Scale.</summary>
    public sealed class DetailView
    {
        /// <summary>
        /// Backing list for Clip and ClipText; never null.
        /// </summary>
        private List<SketchPoint> _clip = new List<SketchPoint>();

        /// <summary>
        /// Scale, X and Y carry no DefaultValue, so they are always written.
        /// </summary>
        public DetailView()
        {
            Id = string.Empty;
            Name = string.Empty;
            Source = string.Empty;
            Label = string.Empty;
            Scale = 10;                 // 1:10
            ShowTitle = true;
            Shapes = new List<DetailShape>();
        }

        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// The denominator of the ratio, so 10 means 1:10.
        /// </summary>
        [XmlAttribute] public double Scale { get; set; }
        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        /// <summary>A view drawn on the paper itself: it has no scale text and no frame.</summary>
        [XmlAttribute, DefaultValue(false)] public bool Paper { get; set; }
        [XmlAttribute, DefaultValue(true)] public bool ShowTitle { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double TitleX { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double TitleY { get; set; }
        /// <summary>
        /// The frame's rectangle. Zero width or height means the view carries none.
        /// </summary>
        [XmlAttribute, DefaultValue(0d)] public double FrameX { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double FrameY { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double FrameWidth { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double FrameHeight { get; set; }
        /// <summary>
        /// A paper view never shows a frame, even with a non-zero size stored.
        /// </summary>
        [XmlIgnore] public bool HasFrame { get { return !Paper && FrameWidth > 0 && FrameHeight > 0; } }
        /// <summary>When set together with a clip, the view is a fragment of this other view.</summary>
        [XmlAttribute, DefaultValue("")] public string Source { get; set; }
        /// <summary>
        /// Only the first two clip points are used, as opposite corners of ClipBounds.
        /// </summary>
        [XmlAttribute("Clip"), DefaultValue("")]
        public string ClipText
        {
            get { return SketchText.Points(_clip); }
            set { _clip = SketchText.ParsePoints(value); }
        }
        [XmlIgnore] public List<SketchPoint> Clip { get { return _clip; } set { _clip = value ?? new List<SketchPoint>(); } }
        [XmlAttribute, DefaultValue("")] public string Label { get; set; }

        [XmlElement("Shape")] public List<DetailShape> Shapes { get; set; }

        /// <summary>
        /// Both a source id and two clip points are needed; either alone leaves the view a plain
        /// one.
        /// </summary>
        [XmlIgnore] public bool IsFragment { get { return !string.IsNullOrEmpty(Source) && _clip.Count >= 2; } }

        [XmlIgnore]
        public SketchBounds ClipBounds
        {
            // Fewer than two points give SketchBounds.Empty rather than an index error.
            get { return _clip.Count < 2 ? SketchBounds.Empty : SketchBounds.FromPoints(_clip[0], _clip[1]); }
        }

        /// <summary>
        /// Paper views show no scale; otherwise the number as SketchText.Number formats it follows
        /// "М 1:".
        /// </summary>
        [XmlIgnore] public string ScaleText { get { return Paper ? string.Empty : "М 1:" + SketchText.Number(Scale); } }
    }

    /// <summary>The sheet: its format, border and title block.</summary>
    public sealed class DetailSheet
    {
        /// <summary>
        /// Starts as an A3 landscape sheet, 420 by 297, with frame and title block shown.
        /// </summary>
        public DetailSheet()
        {
            Format = "A3";
            Width = 420;
            Height = 297;
            Frame = true;
            TitleBlock = true;
            Object = string.Empty;
            Drawing = string.Empty;
            Subtitle = string.Empty;
            Part = string.Empty;
            Date = string.Empty;
            Number = string.Empty;
            Author = string.Empty;
        }

        [XmlAttribute] public string Format { get; set; }
        /// <summary>
        /// Width and Height have no DefaultValue and are always written.
        /// </summary>
        [XmlAttribute] public double Width { get; set; }
        [XmlAttribute] public double Height { get; set; }
        [XmlAttribute, DefaultValue(true)] public bool Frame { get; set; }
        [XmlAttribute, DefaultValue(true)] public bool TitleBlock { get; set; }
        [XmlAttribute, DefaultValue("")] public string Object { get; set; }
        [XmlAttribute, DefaultValue("")] public string Drawing { get; set; }
        [XmlAttribute, DefaultValue("")] public string Subtitle { get; set; }
        [XmlAttribute, DefaultValue("")] public string Part { get; set; }
        [XmlAttribute, DefaultValue("")] public string Date { get; set; }
        [XmlAttribute, DefaultValue("")] public string Number { get; set; }
        [XmlAttribute, DefaultValue("")] public string Author { get; set; }

        /// <summary>At least as wide as it is tall.</summary>
        [XmlIgnore] public bool IsLandscape { get { return Width >= Height; } }
    }

    /// <summary>
    /// The materials legend: its title, position and width.
    /// </summary>
    public sealed class DetailLegend
    {
        /// <summary>
        /// Starts visible at (300, 12) and 110 wide, listing every material.
        /// </summary>
        public DetailLegend()
        {
            Visible = true;
            Title = "ЛЕГЕНДА";
            X = 300;
            Y = 12;
            Width = 110;
        }

        [XmlAttribute, DefaultValue(true)] public bool Visible { get; set; }
        /// <summary>
        /// Title, X, Y and Width have no DefaultValue and are always written, so these starting
        /// values only apply to legends created in code.
        /// </summary>
        [XmlAttribute] public string Title { get; set; }
        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        [XmlAttribute] public double Width { get; set; }
        /// <summary>Show only the materials the drawing uses.</summary>
        [XmlAttribute, DefaultValue(false)] public bool UsedOnly { get; set; }
    }
}
