/*
 * Draws sketch paths and text onto a WPF DrawingContext and measures text widths, as the WPF side
 * of ISketchCanvas. Paths become frozen even-odd StreamGeometry, and colors become frozen brushes
 * kept in one static cache that all instances share. Dash lengths are rescaled to pen widths
 * before drawing. Rotated text and clipping both push state onto the same context, so every push
 * must be popped in reverse order before an enclosing clip or transform is popped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using PEActs;

namespace PEDetailView
{
    // WPF измерване и изчертаване на детайла: линии, запълване, текст и завъртане.
    public sealed class WpfDetailCanvas : ISketchCanvas
    {
        private readonly DrawingContext _context;
        private readonly Typeface _regular;
        private readonly Typeface _bold;
        private readonly double _pixelsPerDip;
        /// <summary>
        /// Shared by all canvases and never emptied, with one entry for each distinct normalized
        /// color key.
        /// </summary>
        private static readonly Dictionary<string, SolidColorBrush> Cache = new Dictionary<string, SolidColorBrush>();

        public WpfDetailCanvas(DrawingContext context, FontFamily family, double pixelsPerDip)
        {
            _context = context;
            _regular = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            _bold = new Typeface(family, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
            _pixelsPerDip = pixelsPerDip;
        }

        /// <summary>
        /// The color is normalized first, so spellings that normalize to the same key share one
        /// brush, which is frozen so the cached instance can't be changed by a caller.
        /// </summary>
        public static SolidColorBrush Brush(string color)
        {
            string key = SketchColors.Normalize(color, "#000000");
            SolidColorBrush brush;
            if (Cache.TryGetValue(key, out brush)) return brush;

            byte red, green, blue;
            SketchColors.ToRgb(key, out red, out green, out blue);
            brush = new SolidColorBrush(Color.FromRgb(red, green, blue));
            brush.Freeze();
            Cache[key] = brush;
            return brush;
        }

        public static Geometry ToGeometry(SketchPath path, bool filled)
        {
            // Even-odd fill leaves a figure that lies inside another as a hole rather than filling
            // it twice.
            StreamGeometry geometry = new StreamGeometry { FillRule = FillRule.EvenOdd };
            using (StreamGeometryContext context = geometry.Open())
            {
                foreach (SketchFigure figure in path.Figures)
                {
                    // A figure with only a start point has nothing to draw and is skipped instead
                    // of opening an empty figure.
                    if (figure.Segments.Count == 0) continue;
                    context.BeginFigure(new Point(figure.Start.X, figure.Start.Y), filled, figure.IsClosed);
                    foreach (SketchSegment segment in figure.Segments)
                    {
                        if (segment.IsCurve)
                            context.BezierTo(
                                new Point(segment.Control1.X, segment.Control1.Y),
                                new Point(segment.Control2.X, segment.Control2.Y),
                                new Point(segment.End.X, segment.End.Y), true, true);
                        else
                            context.LineTo(new Point(segment.End.X, segment.End.Y), true, true);
                    }
                }
            }
            geometry.Freeze();
            return geometry;
        }

        public void DrawPath(SketchPath path, string stroke, double weight, SketchDash dash, string fill)
        {
            bool filled = !string.IsNullOrEmpty(fill);
            Pen pen = null;
            // No pen is made without both a stroke color and a positive weight, and a NaN weight
            // also fails this test.
            if (!string.IsNullOrEmpty(stroke) && weight > 0)
            {
                // DashPattern е в единиците на чертежа; WPF го иска в дебелини на перото.
                pen = new Pen(Brush(stroke), weight) { LineJoin = PenLineJoin.Round };
                double[] pattern = SketchRenderer.DashPattern(dash, weight);
                if (pattern != null)
                {
                    DoubleCollection dashes = new DoubleCollection();
                    // Example: a pattern of 6 and 3 at weight 0.5 becomes 12 and 6 pen widths,
                    // which WPF scales back to 6 and 3 units.
                    foreach (double value in pattern) dashes.Add(value / weight);
                    pen.DashStyle = new DashStyle(dashes, 0);
                    // Flat caps keep each dash at its set length, because other caps would extend
                    // both ends.
                    pen.DashCap = PenLineCap.Flat;
                }
                pen.Freeze();
            }
            // Nothing is drawn when there is neither a fill nor a pen.
            if (!filled && pen == null) return;
            _context.DrawGeometry(filled ? Brush(fill) : null, pen, ToGeometry(path, filled));
        }

        private static FormattedText Format(string text, double emSize, Typeface typeface, Brush brush, double pixelsPerDip)
        {
            return new FormattedText(
                text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                typeface, emSize, brush, pixelsPerDip);
        }

        public void DrawText(string text, SketchPoint origin, double emSize, double angle, bool bold, string color)
        {
            // Empty text and a size that is zero, negative or NaN draw nothing.
            if (string.IsNullOrEmpty(text) || !(emSize > 0)) return;
            FormattedText formatted = Format(text, emSize, bold ? _bold : _regular, Brush(color), _pixelsPerDip);
            bool rotated = Math.Abs(angle) > 1e-9;
            if (rotated)
                _context.PushTransform(new RotateTransform(-angle, origin.X, origin.Y));
            // DrawText places the top-left corner, so subtracting Baseline puts the baseline of
            // the text on origin.Y.
            _context.DrawText(formatted, new Point(origin.X, origin.Y - formatted.Baseline));
            // Pops only the rotation pushed above and leaves any clip pushed earlier in place.
            if (rotated) _context.Pop();
        }

        public double MeasureText(string text, double emSize, bool bold)
        {
            return Measure(text, emSize, bold ? _bold : _regular, _pixelsPerDip);
        }

        public static double Measure(string text, double emSize, Typeface typeface, double pixelsPerDip)
        {
            if (string.IsNullOrEmpty(text) || !(emSize > 0)) return 0;
            // The brush has no effect on width, so a fixed black brush is used.
            FormattedText formatted = Format(text, emSize, typeface, System.Windows.Media.Brushes.Black, pixelsPerDip);
            // Trailing spaces count toward the width.
            return formatted.WidthIncludingTrailingWhitespace;
        }

        public void PushClip(SketchPath path)
        {
            // The clip uses filled even-odd geometry, so inner figures cut holes in the visible
            // area.
            _context.PushClip(ToGeometry(path, true));
        }

        /// <summary>
        /// Pops the most recent push on the context, so it must follow its matching PushClip with
        /// nothing else left pushed in between.
        /// </summary>
        public void PopClip()
        {
            _context.Pop();
        }
    }
}
