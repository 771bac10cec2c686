/*
 * Draws a schematic cross-section of the steel profile or fastener chosen in the steel catalog
 * dialog. The outline is built in millimetres from the family's shape (I, U, L, T, C, Z, SIGMA,
 * FLAT, ROUND, SQUARE, PLATE, RHS, CHS, FASTENER) and the profile's dimensions, then scaled to fit
 * the control. Radii are left out; hollow sections use an even-odd fill.
 */
using System;
using System.Windows;
using System.Windows.Media;
using EldaDor;

namespace EldaDorView
{
    /// <summary>Cross-section sketch of a catalog profile or fastener.</summary>
    public sealed class SteelSectionView : FrameworkElement
    {
        /// <summary>
        /// Registered with AffectsRender, so setting a new profile redraws the sketch; it is drawn
        /// only while Fastener is null.
        /// </summary>
        public static readonly DependencyProperty ProfileProperty = DependencyProperty.Register(
            "Profile", typeof(SteelProfile), typeof(SteelSectionView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// A non-null fastener takes priority over Profile in OnRender.
        /// </summary>
        public static readonly DependencyProperty FastenerProperty = DependencyProperty.Register(
            "Fastener", typeof(SteelFastener), typeof(SteelSectionView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The brush and pen are shared by every instance and frozen once through Freeze, which
        /// makes them unmodifiable.
        /// </summary>
        private static readonly Brush FillBrush = Freeze(new SolidColorBrush(Color.FromRgb(0x9F, 0xB3, 0xC8)));
        private static readonly Pen OutlinePen = Freeze(new Pen(new SolidColorBrush(Color.FromRgb(0x2F, 0x3E, 0x4E)), 1.2));

        public SteelProfile Profile
        {
            get { return (SteelProfile)GetValue(ProfileProperty); }
            set { SetValue(ProfileProperty, value); }
        }

        public SteelFastener Fastener
        {
            get { return (SteelFastener)GetValue(FastenerProperty); }
            set { SetValue(FastenerProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Geometry geometry = Fastener != null ? BuildFastener(Fastener) : BuildProfile(Profile);
            // Zero-size bounds would divide by zero in the scale below, so nothing is drawn.
            if (geometry == null || geometry.Bounds.IsEmpty || geometry.Bounds.Width <= 0 || geometry.Bounds.Height <= 0)
                return;
            const double padding = 12;
            double width = Math.Max(0, ActualWidth - 2 * padding);
            double height = Math.Max(0, ActualHeight - 2 * padding);
            Rect bounds = geometry.Bounds;
            double scale = Math.Min(width / bounds.Width, height / bounds.Height);
            // Also catches a control smaller than the padding, which gives a scale of 0.
            if (!(scale > 0)) return;
            var transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(-bounds.X - bounds.Width / 2, -bounds.Y - bounds.Height / 2));
            transform.Children.Add(new ScaleTransform(scale, scale));
            transform.Children.Add(new TranslateTransform(ActualWidth / 2, ActualHeight / 2));
            Geometry placed = geometry.Clone();
            placed.Transform = transform;
            drawingContext.DrawGeometry(FillBrush, OutlinePen, placed);
        }

        /// <summary>
        /// Each shape needs its own dimensions to be positive and returns null otherwise, so
        /// nothing is drawn; an unknown or missing shape also gives null. When tw or tf is not
        /// positive, t is used in its place. Y grows downward, as in WPF.
        /// </summary>
        private static Geometry BuildProfile(SteelProfile profile)
        {
            if (profile == null) return null;
            string shape = profile.Family != null ? profile.Family.Shape ?? string.Empty : string.Empty;
            double h = profile.Dimension("h");
            double b = profile.Dimension("b");
            double t = profile.Dimension("t");
            double tw = profile.Dimension("tw") > 0 ? profile.Dimension("tw") : t;
            double tf = profile.Dimension("tf") > 0 ? profile.Dimension("tf") : t;
            switch (shape)
            {
                // Twelve corners, clockwise from the top flange's left end, with the web centred
                // on x=0.
                case "I":
                    if (h <= 0 || b <= 0 || tw <= 0 || tf <= 0) return null;
                    return Polygon(-b / 2, 0, b / 2, 0, b / 2, tf, tw / 2, tf, tw / 2, h - tf, b / 2, h - tf, b / 2, h,
                        -b / 2, h, -b / 2, h - tf, -tw / 2, h - tf, -tw / 2, tf, -b / 2, tf);
                // The web lies on the left (x from 0 to tw) and the flanges point right to b.
                case "U":
                    if (h <= 0 || b <= 0 || tw <= 0 || tf <= 0) return null;
                    return Polygon(0, 0, b, 0, b, tf, tw, tf, tw, h - tf, b, h - tf, b, h, 0, h);
                // Equal legs when b is missing: the vertical leg is on the left, the horizontal
                // leg at the bottom.
                case "L":
                    if (b <= 0) b = h;
                    if (h <= 0 || t <= 0) return null;
                    return Polygon(0, 0, t, 0, t, h - t, b, h - t, b, h, 0, h);
                case "T":
                    if (h <= 0 || b <= 0 || tw <= 0 || tf <= 0) return null;
                    return Polygon(-b / 2, 0, b / 2, 0, b / 2, tf, tw / 2, tf, tw / 2, h, -tw / 2, h, -tw / 2, tf, -b / 2, tf);
                // Lipped channel open to the right, with lips of length c turned inward at both
                // flange ends. When c is missing it is min(b/3, h/5); for b=60 and h=200 that
                // gives 20.
                case "C":
                case "SIGMA":
                {
                    if (h <= 0 || b <= 0 || t <= 0) return null;
                    double c = profile.Dimension("c") > 0 ? profile.Dimension("c") : Math.Min(b / 3, h / 5);
                    return Polygon(b, c, b, 0, 0, 0, 0, h, b, h, b, h - c, b - t, h - c, b - t, h - t, t, h - t, t, t, b - t, t, b - t, c);
                }
                // The top flange runs right from the web, and the bottom flange runs left to -b+t.
                case "Z":
                    if (h <= 0 || b <= 0 || t <= 0) return null;
                    return Polygon(0, 0, b, 0, b, t, t, t, t, h, -b + t, h, -b + t, h - t, 0, h - t);
                case "FLAT":
                    if (b <= 0 || t <= 0) return null;
                    return new RectangleGeometry(new Rect(0, 0, b, t));
                // A plate has only a thickness, so it is drawn 12·t wide; t=10 gives a 120×10
                // strip.
                case "PLATE":
                    if (t <= 0) return null;
                    return new RectangleGeometry(new Rect(0, 0, 12 * t, t));
                case "SQUARE":
                {
                    double a = profile.Dimension("a") > 0 ? profile.Dimension("a") : b;
                    return a > 0 ? new RectangleGeometry(new Rect(0, 0, a, a)) : null;
                }
                // ROUND reads d before D, while CHS below reads D before d.
                case "ROUND":
                {
                    double d = profile.Dimension("d") > 0 ? profile.Dimension("d") : profile.Dimension("D");
                    return d > 0 ? new EllipseGeometry(new Point(0, 0), d / 2, d / 2) : null;
                }
                // A square tube when b is missing. The wall must leave an opening (2t < min(b,
                // h)); the even-odd fill then turns the inner rectangle into a hole.
                case "RHS":
                {
                    if (b <= 0) b = h;
                    if (h <= 0 || t <= 0 || 2 * t >= Math.Min(b, h)) return null;
                    var group = new GeometryGroup { FillRule = FillRule.EvenOdd };
                    group.Children.Add(new RectangleGeometry(new Rect(0, 0, b, h)));
                    group.Children.Add(new RectangleGeometry(new Rect(t, t, b - 2 * t, h - 2 * t)));
                    return group;
                }
                // The inner circle's radius is d/2 − t, and it is cut out by the even-odd fill.
                case "CHS":
                {
                    double d = profile.Dimension("D") > 0 ? profile.Dimension("D") : profile.Dimension("d");
                    if (d <= 0 || t <= 0 || 2 * t >= d) return null;
                    var group = new GeometryGroup { FillRule = FillRule.EvenOdd };
                    group.Children.Add(new EllipseGeometry(new Point(0, 0), d / 2, d / 2));
                    group.Children.Add(new EllipseGeometry(new Point(0, 0), d / 2 - t, d / 2 - t));
                    return group;
                }
                default:
                    return null;
            }
        }

        /// <summary>Side view of a bolt: a hexagon head 0.7·d high and 1.6·d wide over the shank.</summary>
        private static Geometry BuildFastener(SteelFastener fastener)
        {
            // Head rectangle from y=0 to 0.7·d, shank below it; the length defaults to 2·d. For
            // d=20 the head is 32 wide and 14 high, and the shank is 20 wide and 40 long.
            double d = fastener.Diameter;
            if (d <= 0) return null;
            double length = fastener.Length > 0 ? fastener.Length : 2 * d;
            double head = 0.7 * d;
            double s = 1.6 * d;
            var group = new GeometryGroup();
            group.Children.Add(new RectangleGeometry(new Rect(-s / 2, 0, s, head)));
            group.Children.Add(new RectangleGeometry(new Rect(-d / 2, head, d, length)));
            return group;
        }

        /// <summary>
        /// Takes x,y pairs: the first pair is the start and each later pair adds a straight edge.
        /// The loop condition drops a trailing odd value, and the figure closes back to the start.
        /// </summary>
        private static Geometry Polygon(params double[] coordinates)
        {
            var figure = new PathFigure { StartPoint = new Point(coordinates[0], coordinates[1]), IsClosed = true, IsFilled = true };
            for (int index = 2; index + 1 < coordinates.Length; index += 2)
                figure.Segments.Add(new LineSegment(new Point(coordinates[index], coordinates[index + 1]), true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>
        /// Returns the same object, so a field initialiser can create and freeze a brush or pen in
        /// one expression.
        /// </summary>
        private static T Freeze<T>(T freezable) where T : Freezable
        {
            freezable.Freeze();
            return freezable;
        }
    }
}
