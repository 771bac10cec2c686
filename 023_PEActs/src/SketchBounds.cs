/*
 * Axis-aligned rectangle for collecting the extent of sketch points and testing points and
 * rectangles against it. A rectangle starts as Empty and grows through Include, one point or
 * rectangle at a time.
 */
using System;

namespace PEActs {
    public struct SketchBounds {
        public static SketchBounds Empty {
            // The sides are inverted extremes, so the first included point sets all four sides to
            // itself.
            get { return new SketchBounds { Left = double.MaxValue, Top = double.MaxValue, Right = double.MinValue, Bottom = double.MinValue }; }
        }

        public double Left, Top, Right, Bottom;
        /// <summary>
        /// A rectangle is empty when its sides are inverted, which holds for Empty until something
        /// is included.
        /// </summary>
        public bool IsEmpty { get { return Right < Left || Bottom < Top; } }
        public double Width { get { return IsEmpty ? 0 : Right - Left; } }
        public double Height { get { return IsEmpty ? 0 : Bottom - Top; } }
        public SketchPoint Center { get { return new SketchPoint((Left + Right) / 2, (Top + Bottom) / 2); } }

        /// <summary>
        /// Including a point can only widen the bounds.
        /// </summary>
        public void Include(SketchPoint point) {
            Left = Math.Min(Left, point.X);
            Top = Math.Min(Top, point.Y);
            Right = Math.Max(Right, point.X);
            Bottom = Math.Max(Bottom, point.Y);
        }

        /// <summary>
        /// Empty rectangles are skipped so their extreme values do not spread into these bounds.
        /// </summary>
        public void Include(SketchBounds other) {
            if (other.IsEmpty) return;
            Include(new SketchPoint(other.Left, other.Top));
            Include(new SketchPoint(other.Right, other.Bottom));
        }

        /// <summary>
        /// Edges count as inside; an empty rectangle contains no point because Left exceeds Right.
        /// </summary>
        public bool Contains(SketchPoint point) { return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom; }
        public bool Contains(SketchBounds other) { return !other.IsEmpty && other.Left >= Left && other.Right <= Right && other.Top >= Top && other.Bottom <= Bottom; }
        /// <summary>
        /// Rectangles that only touch at an edge count as intersecting, and an empty side on either
        /// rectangle always gives false.
        /// </summary>
        public bool Intersects(SketchBounds other) { return !IsEmpty && !other.IsEmpty && other.Left <= Right && other.Right >= Left && other.Top <= Bottom && other.Bottom >= Top; }

        /// <summary>
        /// Accepts any two opposite corners in any order and orders them into the sides.
        /// </summary>
        public static SketchBounds FromPoints(SketchPoint first, SketchPoint second) {
            return new SketchBounds { Left = Math.Min(first.X, second.X), Top = Math.Min(first.Y, second.Y), Right = Math.Max(first.X, second.X), Bottom = Math.Max(first.Y, second.Y) };
        }
    }
}
