/*
 * Plain value types for sketch figures. SketchRenderer switches on SketchShapeKind, paints
 * SketchHatch inside closed contours and turns SketchDash into on/off lengths through DashPattern.
 * SketchArc and SketchSegment are bare field holders with no behaviour.
 */
namespace PEActs
{
    /// <summary>Kind of figure placed on the act sketch canvas.</summary>
    public enum SketchShapeKind
    {
        Line,
        Polyline,
        Rectangle,
        Ellipse,
        Arc,
        Text,
        Dimension,
        Level,
        Leader,
        Point,
    }

    /// <summary>Cross-section hatching used to tell materials apart on plans and sections.</summary>
    public enum SketchHatch
    {
        None,
        Diagonal,
        BackDiagonal,
        Cross,
        Horizontal,
        Vertical,
        /// <summary>
        /// The only pattern DrawHatch fills as spots in the stroke colour instead of stroking thin
        /// lines.
        /// </summary>
        Dots,
    }

    /// <summary>Ink pattern of a line.</summary>
    public enum SketchDash
    {
        /// <summary>
        /// DashPattern returns null for Solid and for any value it does not list.
        /// </summary>
        Solid,
        Dashed,
        Dotted,
        DashDot,
    }

    /// <summary>Horizontal anchoring of a text block against its anchor point.</summary>
    public enum SketchTextAlign
    {
        Left,
        Center,
        Right,
    }

    /// <summary>A circular arc: center, radius and the angles it starts at and sweeps through.</summary>
    public struct SketchArc
    {
        public bool IsValid;
        public SketchPoint Center;
        public double Radius;
        public double StartAngle;
        public double SweepAngle;
    }

    /// <summary>One segment of a sketch figure: a straight line or a cubic curve to its end point.</summary>
    public struct SketchSegment
    {
        public bool IsCurve;
        public SketchPoint Control1;
        public SketchPoint Control2;
        public SketchPoint End;
    }
}
