/*
 * Describes sketch geometry: points in millimetres, styled shapes built from them, and sketches
 * that group shapes in a frame of fixed size. A shape keeps its points in a private list but saves
 * them as one text attribute, formatted and parsed with the invariant culture so that files read
 * the same on any machine. Clone copies far enough that changing a copy's point or shape lists
 * leaves the original alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace PEActs
{
    /// <summary>Точка в милиметри</summary>
    public struct SketchPoint
    {
        public double X;
        public double Y;

        public SketchPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double DistanceTo(SketchPoint other)
        {
            double dx = other.X - X;
            double dy = other.Y - Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public SketchPoint Offset(double dx, double dy)
        {
            return new SketchPoint(X + dx, Y + dy);
        }

        public override string ToString()
        {
            // Uses the same "x,y" form as one entry of PointsText.
            return SketchText.Number(X) + "," + SketchText.Number(Y);
        }
    }

    /// <summary>
    /// Един елемент на скицата.
    /// </summary>
    public sealed class SketchShape
    {
        private List<SketchPoint> _points = new List<SketchPoint>();

        public SketchShape()
        {
            Stroke = "#000000";
            Weight = 0.35;
            Fill = String.Empty;
            Text = String.Empty;
            Size = 2.5;
        }

        [XmlAttribute]
        public SketchShapeKind Kind { get; set; }

        /// <summary>Точките в милиметри, “x,y” през интервал.</summary>
        [XmlAttribute("Points")]
        public string PointsText
        {
            // The text is rebuilt from the list on every read. Setting it replaces the list with
            // the parsed points, and entries that fail to parse are dropped.
            get { return SketchText.Points(_points); }
            set { _points = SketchText.ParsePoints(value); }
        }

        [XmlIgnore]
        public List<SketchPoint> Points
        {
            get { return _points; }
            // A null value becomes an empty list, so _points is never null.
            set { _points = value ?? new List<SketchPoint>(); }
        }

        /// <summary>
        /// Attributes equal to their DefaultValue are left out on save, and the constructor sets
        /// the same values, so they come back unchanged on load.
        /// </summary>
        [XmlAttribute, System.ComponentModel.DefaultValue("#000000")]
        public string Stroke { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(0.35)]
        public double Weight { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(SketchDash.Solid)]
        public SketchDash Dash { get; set; }

        /// <summary>Празно — без запълване.</summary>
        [XmlAttribute, System.ComponentModel.DefaultValue("")]
        public string Fill { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(SketchHatch.None)]
        public SketchHatch Hatch { get; set; }

        /// <summary>Полилиния да се затвори — само за Polyline.</summary>
        [XmlAttribute, System.ComponentModel.DefaultValue(false)]
        public bool Closed { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(false)]
        public bool StartArrow { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(false)]
        public bool EndArrow { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue("")]
        public string Text { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(2.5)]
        public double Size { get; set; }

        /// <summary>Завъртане в градуси.</summary>
        [XmlAttribute, System.ComponentModel.DefaultValue(0.0)]
        public double Angle { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(SketchTextAlign.Left)]
        public SketchTextAlign Align { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(false)]
        public bool Bold { get; set; }

        public SketchShape Clone()
        {
            // MemberwiseClone would share the point list, so a new list is made. SketchPoint is a
            // struct, so the list holds copies of the points.
            SketchShape copy = (SketchShape)MemberwiseClone();
            copy._points = new List<SketchPoint>(_points);
            return copy;
        }

        /// <summary>Правоъгълник, елипса или затворена полилиния с поне 3 точки.</summary>
        [XmlIgnore]
        public bool IsClosedContour
        {
            get
            {
                // && binds tighter than ||, so Closed and the point count only matter for a
                // Polyline. A closed polyline with 2 points is not a contour.
                return Kind == SketchShapeKind.Rectangle ||
                    Kind == SketchShapeKind.Ellipse ||
                    Kind == SketchShapeKind.Polyline && Closed && _points.Count >= 3;
            }
        }

        /// <summary>Изнесеният текст има Text и Size.</summary>
        [XmlIgnore]
        public bool HasText
        {
            get
            {
                return Kind == SketchShapeKind.Text ||
                    Kind == SketchShapeKind.Dimension ||
                    Kind == SketchShapeKind.Level ||
                    Kind == SketchShapeKind.Leader ||
                    Kind == SketchShapeKind.Point;
            }
        }
    }

    /// <summary>
    /// Една скица.
    /// </summary>
    public sealed class SketchModel
    {
        /// <summary>
        /// Defaults in millimetres for a new sketch's frame.
        /// </summary>
        public const double DefaultWidth = 170;   // ширина на рамката върху формата
        public const double DefaultHeight = 110;

        public SketchModel()
        {
            Key = String.Empty;
            Caption = String.Empty;
            Width = DefaultWidth;
            Height = DefaultHeight;
            Shapes = new List<SketchShape>();
        }

        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute, DefaultValue("")]
        public string Caption { get; set; }

        /// <summary>Ширина на скицата в mm.</summary>
        [XmlAttribute]
        public double Width { get; set; }

        [XmlAttribute]
        public double Height { get; set; }

        [XmlAttribute, DefaultValue(0.0)]
        public double Scale { get; set; }

        [XmlElement("Shape")]
        public List<SketchShape> Shapes { get; set; }

        public SketchModel Clone()
        {
            // Copies the scalar settings, then adds a clone of every shape, so the two sketches
            // share no shape objects.
            SketchModel copy = new SketchModel
            {
                Key = Key,
                Caption = Caption,
                Width = Width,
                Height = Height,
                Scale = Scale
            };
            foreach (SketchShape shape in Shapes)
            {
                copy.Shapes.Add(shape.Clone());
            }

            return copy;
        }
    }

    /// <summary>Координатите като текст, независимо от културата на машината.</summary>
    public static class SketchText
    {
        public static string Number(double value)
        {
            // Rounds to 3 decimals and drops trailing zeros: 12.34567 becomes "12.346" and 5.0
            // becomes "5".
            return Math.Round(value, 3).ToString("0.###", CultureInfo.InvariantCulture);
        }

        public static string Points(IList<SketchPoint> points)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(' ');
                }

                // Invariant culture always writes a decimal point, never a comma, so the comma
                // between X and Y stays unambiguous.
                sb.Append(Number(points[i].X)).Append(',').Append(Number(points[i].Y));
            }

            return sb.ToString();
        }

        public static List<SketchPoint> ParsePoints(string text)
        {
            List<SketchPoint> result = new List<SketchPoint>();
            if (String.IsNullOrWhiteSpace(text))
            {
                return result;
            }

            // Spaces, tabs, line breaks and semicolons all separate entries, and empty entries are
            // ignored.
            string[] parts = text.Split(new[] { ' ', '\t', '\r', '\n', ';' },
                StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                // Splits at the first comma. comma > 0 rejects entries that start with a comma. In
                // "1,2,3" the Y part "2,3" fails to parse under NumberStyles.Float, so the whole
                // entry is skipped.
                int comma = part.IndexOf(',');
                double x, y;
                // The invariant culture accepts "NaN" and "Infinity", so these are filtered out
                // explicitly. Values too large for a double also fail TryParse, so such entries
                // are skipped too.
                if (comma > 0 &&
                    Double.TryParse(part.Substring(0, comma), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out x) &&
                    Double.TryParse(part.Substring(comma + 1), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out y) &&
                    !Double.IsNaN(x) && !Double.IsNaN(y) && !Double.IsInfinity(x) && !Double.IsInfinity(y))
                {
                    result.Add(new SketchPoint(x, y));
                }
            }

            return result;
        }
    }
}
