/*
 * A WPF element that draws one chart from a UiChart's values and labels straight in OnRender, as a
 * pie, a line or bars depending on Kind. Line and bar charts share DrawAxes. It rounds the value
 * range through NiceScale, maps values to Y, draws gridlines with axis labels, then draws either a
 * bar per slot or a polyline with dots. The pie path sums the positive values, sweeps wedges
 * clockwise from the top and lists a legend with percentages. Colors and the font are looked up as
 * theme resources on every render, with fixed fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SysaRioView;

/// <summary>Оформена графика: линеен / стълбов / кръгов.</summary>
public sealed class ScriptChart : FrameworkElement
{
    /// <summary>
    /// Never null after construction: a null chart is replaced by an empty one, which OnRender then
    /// reports as having no data.
    /// </summary>
    private readonly SysaRio.UiChart _chart;

    private const double ChartHeight = 260;
    private const double FontSize = 11.5;

    // Фиксирана ориентировъчна палитра (данни). Синьото е доминантно.
    private static readonly Color[] Palette =
    {
        Color.FromRgb(0x0F, 0x6C, 0xBD),
        Color.FromRgb(0x0B, 0x72, 0x85),
        Color.FromRgb(0xD9, 0x48, 0x0F),
        Color.FromRgb(0x13, 0x73, 0x33),
        Color.FromRgb(0x70, 0x48, 0xE8),
        Color.FromRgb(0xF5, 0x9E, 0x0B),
        Color.FromRgb(0xC9, 0x2A, 0x2A),
        Color.FromRgb(0x5F, 0x6B, 0x7A),
    };

    public ScriptChart(SysaRio.UiChart chart)
    {
        _chart = chart ?? new SysaRio.UiChart();
        SnapsToDevicePixels = true;
    }

    public SysaRio.UiChart Chart => _chart;

    /// <summary>
    /// Height is always 260. Without a width limit the element asks for 640, otherwise for the full
    /// available width but at least 260.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
        => new(double.IsInfinity(availableSize.Width) ? 640 : Math.Max(ChartHeight, availableSize.Width), ChartHeight);

    protected override void OnRender(DrawingContext context)
    {
        var bounds = new Rect(0, 0, ActualWidth, ActualHeight);
        context.DrawRectangle(Brushes.Transparent, null, bounds); // цялата площ е цел за събития

        // Returning here also keeps values.Max() in DrawAxes from throwing on an empty sequence.
        if (_chart.Values.Count == 0)
        {
            DrawText(context, "Няма данни за графиката.", new Point(8, 8), ThemeBrush("PE.Brush.InkMuted", Colors.Gray), FontSize, TextAlignment.Left, bounds.Width - 16);
            return;
        }

        switch (_chart.Kind)
        {
            case SysaRio.ChartKind.Pie:
                DrawPie(context, bounds);
                break;
            case SysaRio.ChartKind.Line:
                DrawAxes(context, bounds, isLine: true);
                break;
            // Any kind other than Pie and Line is drawn as bars.
            default:
                DrawAxes(context, bounds, isLine: false);
                break;
        }
    }

    private void DrawAxes(DrawingContext context, Rect bounds, bool isLine)
    {
        var values = _chart.Values;
        var count = values.Count;

        // Clamping both ends to zero makes the range always include zero, so bars grow from a zero
        // baseline.
        double max = Math.Max(0, values.Max());
        double min = Math.Min(0, values.Min());
        // Example: max 87, min 0 gives range 87, raw 17.4, magnitude 10, normalized 1.74, step 20
        // and top ceil(87/20)*20 = 100.
        double top = NiceScale(max, min, out double step);
        // For negative data this second call overwrites step with the negative side's step.
        // Example: min -3 gives bottom -3 and step 1.
        double bottom = min < 0 ? -NiceScale(-min, 0, out step) : 0;
        // Keeps the span positive so ValueToY never divides by zero.
        if (top - bottom <= 0) top = bottom + 1;

        bool hasTitle = !string.IsNullOrWhiteSpace(_chart.ValueTitle);
        // The 64 px left margin holds axis labels and the 44 px bottom holds category labels. The
        // top is 30 px with a title and 14 without, and each side is at least 10 px.
        var plot = new Rect(
            64,
            hasTitle ? 30 : 14,
            Math.Max(10, bounds.Width - 64 - 14),
            Math.Max(10, bounds.Height - (hasTitle ? 30 : 14) - 44));

        var muted = ThemeBrush("PE.Brush.InkMuted", Colors.Gray);
        var gridPen = new Pen(ThemeBrush("PE.Brush.Divider", Color.FromRgb(0xE5, 0xE7, 0xEB)), 1);
        var zeroPen = new Pen(ThemeBrush("PE.Brush.DividerStrong", Color.FromRgb(0xC5, 0xCB, 0xD3)), 1);

        // Linear map: bottom lands on plot.Bottom and top on plot.Top.
        double ValueToY(double value) => plot.Bottom - (value - bottom) / (top - bottom) * plot.Height;

        // The loop caps gridlines at 12 intervals and splits the span evenly by min(steps, 12).
        // With more steps the lines fall at equal fractions rather than at multiples of step.
        int steps = Math.Max(1, (int)Math.Round((top - bottom) / step));
        for (int i = 0; i <= steps && i <= 12; i++)
        {
            double value = bottom + i * (top - bottom) / Math.Min(steps, 12);
            // Rounding and adding 0.5 centers the 1 px line on a device pixel so it stays sharp.
            double y = Math.Round(ValueToY(value)) + 0.5;
            context.DrawLine(Math.Abs(value) < 1e-12 ? zeroPen : gridPen,
                new Point(plot.Left, y), new Point(plot.Right, y));
            DrawText(context, ScriptFormat.Axis(value), new Point(plot.Left - 8, y - 8),
                muted, FontSize, TextAlignment.Right, 52);
        }

        double slot = plot.Width / count;
        // Aims at about 64 px per label. Example: 30 values on a 450 px plot gives ceil(4.27) = 5,
        // so every fifth slot is labelled across five slots' width.
        int labelStep = Math.Max(1, (int)Math.Ceiling(count * 64 / plot.Width)); // през няколко, ако не стигат
        var barBrush = new SolidColorBrush(Palette[0]);

        var points = new List<Point>();
        for (int i = 0; i < count; i++)
        {
            double centerX = plot.Left + slot * (i + 0.5);
            double v = values[i];

            if (isLine)
            {
                points.Add(new Point(centerX, ValueToY(v)));
            }
            else
            {
                // The bar takes 62% of its slot, clamped between 2 and 56 px.
                double barWidth = Math.Max(2, Math.Min(56, slot * 0.62));
                // The bar spans from zero to the value, so negative bars hang below the zero line.
                // The 1 px minimum keeps zero values visible.
                double yTop = ValueToY(Math.Max(0, v));
                double yBottom = ValueToY(Math.Min(0, v));
                context.DrawRoundedRectangle(barBrush, null,
                    new Rect(centerX - barWidth / 2, yTop, barWidth, Math.Max(1, yBottom - yTop)), 2, 2);

                // Value labels above bars appear only with at most 24 bars and bars at least 18 px
                // wide.
                if (count <= 24 && barWidth >= 18)
                    DrawText(context, ScriptFormat.Axis(v), new Point(centerX - slot / 2, yTop - 16),
                        ThemeBrush("PE.Brush.InkBody", Colors.Black), 10.5, TextAlignment.Center, slot);
            }

            // Slots past the end of Labels get no label. Each label is centered over labelStep
            // slots.
            if (i % labelStep == 0 && i < _chart.Labels.Count)
                DrawText(context, _chart.Labels[i], new Point(centerX - slot * labelStep / 2, plot.Bottom + 6),
                    muted, FontSize, TextAlignment.Center, slot * labelStep);
        }

        if (isLine && points.Count > 0)
        {
            var linePen = new Pen(barBrush, 2.2) { LineJoin = PenLineJoin.Round };
            var geometry = new StreamGeometry();
            using (var g = geometry.Open())
            {
                // The figure is open and unfilled. With a single point PolyLineTo gets an empty
                // list and only the dot shows.
                g.BeginFigure(points[0], false, false);
                g.PolyLineTo(points.Skip(1).ToList(), true, true);
            }
            geometry.Freeze();
            context.DrawGeometry(null, linePen, geometry);
            // Dots are drawn after the line so they sit on top, filled with the surface color.
            foreach (var p in points)
                context.DrawEllipse(ThemeBrush("PE.Brush.Surface", Colors.White), linePen, p, 3.5, 3.5);
        }

        // plot.Left - 56 puts the title at x = 8, above the axis labels.
        if (hasTitle)
            DrawText(context, _chart.ValueTitle, new Point(plot.Left - 56, 2),
                muted, FontSize, TextAlignment.Left, 240);
    }

    /// <summary>
    /// Returns the smallest multiple of a 1, 2, 5 or 10 times 10^n step that covers the larger
    /// magnitude, aiming at about five steps.
    /// </summary>
    private static double NiceScale(double max, double min, out double step)
    {
        double range = Math.Max(Math.Abs(max), Math.Abs(min));
        // All-zero data lands here and gets a 0..1 scale with step 0.2.
        if (range <= 0) { step = 0.2; return 1; }

        double raw = range / 5.0;
        double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        double normalized = raw / magnitude;
        step = (normalized <= 1 ? 1 : normalized <= 2 ? 2 : normalized <= 5 ? 5 : 10) * magnitude;

        return Math.Ceiling(range / step) * step;
    }

    private void DrawPie(DrawingContext context, Rect bounds)
    {
        var values = _chart.Values;
        // Only positive values count toward the total and get wedges. If there are none, nothing
        // at all is drawn.
        double total = values.Where(x => x > 0).Sum();
        if (total <= 0)
            return;

        // The radius is bounded by half the height minus 12 and a quarter of the width. The circle
        // sits 16 px from the left edge.
        double radius = Math.Min(bounds.Height / 2 - 12, bounds.Width / 4);
        var center = new Point(radius + 16, bounds.Height / 2);
        // In screen coordinates Y grows downward, so -90 degrees is the top and growing angles
        // move clockwise.
        double angle = -90;
        var pen = new Pen(ThemeBrush("PE.Brush.Surface", Colors.White), 2);

        for (int i = 0; i < values.Count; i++)
        {
            if (values[i] <= 0)
                continue;

            // Example: values 3 and 1 give total 4, so the first wedge sweeps 270 degrees, from
            // -90 to 180.
            double sweep = values[i] / total * 360;
            // The color follows index i rather than wedge order, so legend row i matches its wedge
            // even when non-positive values are skipped.
            var brush = new SolidColorBrush(Palette[i % Palette.Length]);
            // A lone wedge of the whole circle is drawn as an ellipse, because an arc whose start
            // and end coincide draws nothing.
            if (sweep >= 359.99)
                context.DrawEllipse(brush, pen, center, radius, radius);
            else
                context.DrawGeometry(brush, pen, Slice(center, radius, angle, sweep));
            angle += sweep;
        }

        double legendX = center.X + radius + 28;
        // Legend rows are 22 px tall. At height 260 that is (260 - 16) / 22 = 11 rows.
        int visible = Math.Min(values.Count, (int)((bounds.Height - 16) / 22));
        // Centers the legend block vertically, but never starts it above y = 8.
        double startY = Math.Max(8, (bounds.Height - visible * 22) / 2);
        var ink = ThemeBrush("PE.Brush.InkBody", Colors.Black);
        var muted = ThemeBrush("PE.Brush.InkMuted", Colors.Gray);

        for (int i = 0; i < visible; i++)
        {
            double y = startY + i * 22;
            string label = i < _chart.Labels.Count ? _chart.Labels[i] : string.Empty;
            // Non-positive values are listed with 0 %.
            double percent = values[i] > 0 ? values[i] / total * 100 : 0;

            context.DrawRoundedRectangle(new SolidColorBrush(Palette[i % Palette.Length]), null,
                new Rect(legendX, y + 3, 12, 12), 3, 3);
            DrawText(context, label, new Point(legendX + 20, y), ink, 12, TextAlignment.Left,
                Math.Max(40, bounds.Width - legendX - 190));
            // The right column is 160 px wide and ends 10 px from the edge. The label width above
            // leaves 190 px for it.
            DrawText(context, percent.ToString("0.#", ScriptFormat.Culture) + " %  ·  " + ScriptFormat.Number(values[i]),
                new Point(bounds.Width - 170, y), muted, 12, TextAlignment.Right, 160);
        }

        // Counts the values that did not fit in the legend.
        if (values.Count > visible)
            DrawText(context, string.Format(CultureInfo.CurrentCulture, "… и още {0}", values.Count - visible),
                new Point(legendX + 20, startY + visible * 22), muted, FontSize, TextAlignment.Left, 200);
    }

    /// <summary>
    /// Builds a closed wedge: center, line to the start point, arc to the end point. The large-arc
    /// flag is set past 180 degrees so the arc takes the long way.
    /// </summary>
    private static Geometry Slice(Point center, double radius, double startAngle, double sweep)
    {
        var start = PointOnCircle(center, radius, startAngle);
        var end = PointOnCircle(center, radius, startAngle + sweep);

        var geometry = new StreamGeometry();
        using (var g = geometry.Open())
        {
            g.BeginFigure(center, true, true);
            g.LineTo(start, true, true);
            g.ArcTo(end, new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true, true);
        }
        geometry.Freeze();
        return geometry;
    }

    /// <summary>
    /// Angle is in degrees, with 0 pointing right.
    /// </summary>
    private static Point PointOnCircle(Point center, double radius, double angle)
    {
        double rad = angle * Math.PI / 180;
        return new Point(center.X + radius * Math.Cos(rad), center.Y + radius * Math.Sin(rad));
    }

    private void DrawText(DrawingContext context, string text, Point origin, Brush brush, double size,
        TextAlignment alignment, double width)
    {
        // Empty text and boxes 4 px or narrower are skipped.
        if (string.IsNullOrEmpty(text) || width <= 4)
            return;

        var family = TryFindResource("PE.Font.Text") as FontFamily ?? new FontFamily("Segoe UI");
        var typeface = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        // One line only, trimmed with an ellipsis to the given width. Alignment applies inside
        // that width, measured from origin.
        var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
            size, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
        {
            MaxTextWidth = width,
            MaxLineCount = 1,
            Trimming = TextTrimming.CharacterEllipsis,
            TextAlignment = alignment,
        };
        context.DrawText(formatted, origin);
    }

    /// <summary>
    /// Each call looks up the resource again and allocates a fallback brush when it is missing.
    /// </summary>
    private Brush ThemeBrush(string key, Color fallback)
        => TryFindResource(key) as Brush ?? new SolidColorBrush(fallback);
}
