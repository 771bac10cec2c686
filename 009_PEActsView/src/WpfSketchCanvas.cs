/*
 * The WPF side of ISketchCanvas for act sketches: paths become frozen even-odd StreamGeometry drawn
 * with frozen brushes, dash lengths are turned into pen widths, text is placed on its baseline and
 * measured with the same typefaces. The sheet preview and the sketch editor draw through it under
 * their own transforms, so every value here is in sketch millimetres.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using PEActs;

namespace PEActsView
{
    /// <summary>Рисува скицата върху DrawingContext на WPF.</summary>
    internal sealed class WpfSketchCanvas : ISketchCanvas
    {
        private readonly DrawingContext _context;
        private readonly Typeface _regular;
        private readonly Typeface _bold;
        private readonly double _pixelsPerDip;

        public WpfSketchCanvas(DrawingContext context, FontFamily family, double pixelsPerDip)
        {
            _context = context;
            _regular = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            _bold = new Typeface(family, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
            _pixelsPerDip = pixelsPerDip;
        }

        private static Brush ToBrush(string color)
        {
            byte red, green, blue;
            SketchColors.ToRgb(color, out red, out green, out blue);
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(red, green, blue));
            brush.Freeze();
            return brush;
        }

        private static Geometry ToGeometry(SketchPath path, bool filled)
        {
            // Even-odd fill leaves a figure inside another as a hole.
            StreamGeometry geometry = new StreamGeometry { FillRule = FillRule.EvenOdd };
            using (StreamGeometryContext context = geometry.Open())
            {
                foreach (SketchFigure figure in path.Figures)
                {
                    if (figure.Segments.Count == 0) continue;
                    context.BeginFigure(new Point(figure.Start.X, figure.Start.Y), filled, figure.IsClosed);
                    foreach (SketchSegment segment in figure.Segments)
                    {
                        if (segment.IsCurve)
                            context.BezierTo(new Point(segment.Control1.X, segment.Control1.Y),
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

        public void DrawPath(SketchPath path, string stroke, double weight, SketchDash dash, string fill = null)
        {
            bool filled = !string.IsNullOrEmpty(fill);
            Pen pen = null;
            if (!string.IsNullOrEmpty(stroke) && weight > 0)
            {
                pen = new Pen(ToBrush(stroke), weight) { LineJoin = PenLineJoin.Round };
                double[] pattern = SketchRenderer.DashPattern(dash, weight);
                if (pattern != null)
                {
                    // DashPattern is in sketch units; WPF wants it in pen widths.
                    DoubleCollection dashes = new DoubleCollection();
                    foreach (double value in pattern) dashes.Add(value / weight);
                    pen.DashStyle = new DashStyle(dashes, 0);
                    pen.DashCap = PenLineCap.Flat;
                }
                pen.Freeze();
            }
            if (!filled && pen == null) return;
            _context.DrawGeometry(filled ? ToBrush(fill) : null, pen, ToGeometry(path, filled));
        }

        private FormattedText Format(string text, double emSize, bool bold, Brush brush)
        {
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                bold ? _bold : _regular, emSize, brush, _pixelsPerDip);
        }

        public void DrawText(string text, SketchPoint origin, double emSize, double angle, bool bold, string color)
        {
            if (string.IsNullOrEmpty(text) || !(emSize > 0)) return;
            FormattedText formatted = Format(text, emSize, bold, ToBrush(color));
            bool rotated = Math.Abs(angle) > 1e-9;
            if (rotated)
                _context.PushTransform(new RotateTransform(-angle, origin.X, origin.Y));
            // The baseline of the text lands on origin.Y.
            _context.DrawText(formatted, new Point(origin.X, origin.Y - formatted.Baseline));
            if (rotated) _context.Pop();
        }

        public double MeasureText(string text, double emSize, bool bold)
        {
            if (string.IsNullOrEmpty(text) || !(emSize > 0)) return 0;
            return Format(text, emSize, bold, Brushes.Black).WidthIncludingTrailingWhitespace;
        }

        public void PushClip(SketchPath path)
        {
            _context.PushClip(ToGeometry(path, true));
        }

        public void PopClip()
        {
            _context.Pop();
        }
    }
}
