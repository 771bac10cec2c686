/*
 * Declares kind enumerations for scene items, sizes, shapes and snaps, plus a snap result that
 * pairs a point and its kind with optional guide points on each axis.
 */
using PEActs;

namespace PEDetail
{
    public enum DetailSceneKind { Shape, ViewTitle, Legend, TitleBlock }
    public enum DetailSizeKind { Length, Angle, Segment, Width, Height, Diameter, Radius, Thickness }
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
}
