/*
 * Draws a reinforcing bar's bent outline as a polyline that is scaled and centred inside the
 * element, then writes each parameter value beside the segment that uses it. All drawing happens
 * in OnRender, which rebuilds the geometry from the model every pass; the dependency properties
 * carry AffectsRender, so replacing any of them triggers a redraw. The wavy kind swaps the
 * polyline for a sampled sine curve and labels only its height and step. RenderPng reuses OnRender
 * by laying out an off-screen instance over a white rectangle and encoding it at double
 * resolution.
 */
using EldaDor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EldaDorView
{
  public class RebarSketch : FrameworkElement
  {
    /// <summary>
    /// A redraw follows only when a different model is assigned; changing values inside the same
    /// model object raises no property change here.
    /// </summary>
    public static readonly DependencyProperty ShapeProperty = DependencyProperty.Register(
      nameof(Shape), typeof(RebarShapeModel), typeof(RebarSketch),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty LabelFontSizeProperty = DependencyProperty.Register(
      nameof(LabelFontSize), typeof(double), typeof(RebarSketch),
      new FrameworkPropertyMetadata(15d, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
      nameof(StrokeThickness), typeof(double), typeof(RebarSketch),
      new FrameworkPropertyMetadata(4d, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// A default value in metadata is one instance shared by every sketch that leaves Stroke unset.
    /// </summary>
    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
      nameof(Stroke), typeof(Brush), typeof(RebarSketch),
      new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0x2B, 0x57, 0x9A)),
        FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ShowLabelsProperty = DependencyProperty.Register(
      nameof(ShowLabels), typeof(bool), typeof(RebarSketch),
      new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
    private static readonly Typeface LabelTypeface = new Typeface(new FontFamily("Segoe UI"),
      FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);

    public RebarShapeModel Shape
    {
      get => (RebarShapeModel)GetValue(ShapeProperty);
      set => SetValue(ShapeProperty, value);
    }

    public double LabelFontSize
    {
      get => (double)GetValue(LabelFontSizeProperty);
      set => SetValue(LabelFontSizeProperty, value);
    }

    public double StrokeThickness
    {
      get => (double)GetValue(StrokeThicknessProperty);
      set => SetValue(StrokeThicknessProperty, value);
    }

    public Brush Stroke
    {
      get => (Brush)GetValue(StrokeProperty);
      set => SetValue(StrokeProperty, value);
    }

    public bool ShowLabels
    {
      get => (bool)GetValue(ShowLabelsProperty);
      set => SetValue(ShowLabelsProperty, value);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      RebarShapeModel shape = Shape;
      double width = ActualWidth;
      double height = ActualHeight;
      // Below 12 device-independent pixels per side, or with no model, nothing is drawn.
      if (shape == null || width < 12 || height < 12) return;
      IList<RebarSegment> segments = RebarShapeModel.Segments(shape.Kind);
      // The longest parameter, at least 1, sets the reference for the minimum drawn length below.
      double unit = Math.Max(1, segments.Max(x => shape.Parameter(x.ParameterIndex)));
      var raw = new List<Point> { new Point(0, 0) };
      foreach (var segment in segments)
      {
        // Short segments are drawn at no less than 15% of the longest so they stay visible, e.g.
        // parameters 400 and 30 give unit 400 and a drawn length of 60; the labels still show the
        // real value 30.
        double length = Math.Max(shape.Parameter(segment.ParameterIndex), unit * 0.15);
        Point previous = raw[raw.Count - 1];
        raw.Add(new Point(previous.X + segment.DirectionX * length, previous.Y + segment.DirectionY * length));
      }
      bool undulating = shape.Kind == RebarShapeKind.SSpacer;
      if (undulating)
      {
        double amplitude = Math.Max(shape.A, 1) / 2;
        double step = Math.Max(shape.B, 1);
        // 73 samples spaced step/12 apart cover 6*step, which is three full sine periods; point 12
        // therefore lies one step (a half wave) from the start. Amplitude is A/2, so crest to
        // trough equals A, and the minus sign makes the first half wave rise because screen Y
        // grows downward.
        raw = Enumerable.Range(0, 73).Select(i => i * 6 * step / 72)
          .Select(x => new Point(x, -amplitude * Math.Sin(Math.PI * x / step))).ToList();
      }
      double minimumX = raw.Min(p => p.X);
      double maximumX = raw.Max(p => p.X);
      double minimumY = raw.Min(p => p.Y);
      double maximumY = raw.Max(p => p.Y);
      // With labels on, the padding leaves room for text around the outline; without them, it only
      // keeps the stroke from being clipped.
      double horizontalPadding = ShowLabels ? LabelFontSize * 2.6 : StrokeThickness + 1;
      double verticalPadding = ShowLabels ? LabelFontSize * 1.9 : StrokeThickness + 1;
      double rawWidth = Math.Max(maximumX - minimumX, 0.000001);
      double rawHeight = Math.Max(maximumY - minimumY, 0.000001);
      // 仅当形状的坐标路径结果高度过小时使用横向比例尺，避免结果不可视。
      double scale = maximumY - minimumY < 0.000001
        ? (width - 2 * horizontalPadding) / rawWidth
        : Math.Min(
          (width - 2 * horizontalPadding) / rawWidth,
          (height - 2 * verticalPadding) / rawHeight);
      // The scale turns negative when padding exceeds the size, e.g. width 60 with font 15 leaves
      // 60 - 2*39 = -18, and then nothing is drawn.
      if (scale <= 0) return;
      // The offsets move the scaled bounding box so that it is centred in the element on both
      // axes.
      double offsetX = (width - (maximumX - minimumX) * scale) / 2 - minimumX * scale;
      double offsetY = (height - (maximumY - minimumY) * scale) / 2 - minimumY * scale;
      var points = raw.Select(p => new Point(p.X * scale + offsetX, p.Y * scale + offsetY)).ToList();
      // This is the mean of the vertices, not an area centroid; it only decides which side of each
      // segment faces outward.
      var centroid = new Point(points.Average(p => p.X), points.Average(p => p.Y));
      var pen = new Pen(Stroke, StrokeThickness) { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
      var geometry = new StreamGeometry();
      using (StreamGeometryContext context = geometry.Open())
      {
        // The figure is open and unfilled, and its joins are stroked, so only the bar line
        // appears.
        context.BeginFigure(points[0], false, false);
        context.PolyLineTo(points.Skip(1).ToList(), true, true);
      }
      geometry.Freeze();
      drawingContext.DrawGeometry(null, pen, geometry);
      if (!ShowLabels) return;
      double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
      if (undulating)
      {
        FormattedText amplitudeText = CreateLabel(shape.A, pixelsPerDip);
        FormattedText stepText = CreateLabel(shape.B, pixelsPerDip);
        double labelX = points.Min(p => p.X);
        double top = points.Min(p => p.Y);
        double bottom = points.Max(p => p.Y);
        double middleY = (top + bottom) / 2;
        // Points 0 and 12 are one step apart, so the step label sits under the first half wave.
        double middleX = (points[0].X + points[12].X) / 2;
        drawingContext.DrawText(amplitudeText,
          new Point(labelX - LabelFontSize * 0.5 - amplitudeText.Width, middleY - amplitudeText.Height / 2));
        drawingContext.DrawText(stepText, new Point(middleX - stepText.Width / 2, bottom + LabelFontSize * 0.3));
        return;
      }
      // Shapes can reuse a parameter on several segments; each value is labelled once, on the
      // first segment that uses it.
      var drawn = new HashSet<int>();
      for (int i = 0; i < segments.Count; i++)
      {
        RebarSegment segment = segments[i];
        if (!drawn.Add(segment.ParameterIndex)) continue;
        FormattedText label = new FormattedText(shape.Parameter(segment.ParameterIndex).ToString("0.#", CultureInfo.CurrentCulture),
          CultureInfo.CurrentCulture, FlowDirection.LeftToRight, LabelTypeface, LabelFontSize, Brushes.Black, pixelsPerDip);
        // The vertex list starts with the origin and adds one point per segment, so segment i runs
        // from points[i] to points[i+1].
        Point a = points[i];
        Point b = points[i + 1];
        var mid = new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        // Half the larger text side is used as the offset, so the text clears the line whatever
        // the segment's direction.
        double labelRadius = Math.Max(label.Width, label.Height) / 2;
        // 选取轮廓法向量使文字远离整体线条中心；单段直线统一标注在上方。
        var normal = new Vector(-segment.DirectionY, segment.DirectionX);
        // A dot product below zero means the perpendicular points toward the centroid, so it is
        // flipped to place the text outside the outline.
        if (points.Count == 2) normal = new Vector(0, -1);
        else if (Vector.Multiply(normal, mid - centroid) < 0) normal = -normal;
        Point labelCenter = mid + normal * (LabelFontSize * 0.5 + labelRadius);
        // 该形状的第三个参数标注在所在线段终点的左侧。
        if (shape.Kind == RebarShapeKind.StairHook && segment.ParameterIndex == 2) labelCenter = b + new Vector(-1, 0) * (LabelFontSize * 0.5 + label.Width / 2);
        drawingContext.DrawText(label, new Point(labelCenter.X - label.Width / 2, labelCenter.Y - label.Height / 2));
      }
    }

    /// <summary>
    /// This uses the same one-decimal, current-culture format as the segment labels, so wavy and
    /// bent bars print numbers alike.
    /// </summary>
    private FormattedText CreateLabel(double value, double pixelsPerDip)
      => new FormattedText(value.ToString("0.#", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
        FlowDirection.LeftToRight, LabelTypeface, LabelFontSize, Brushes.Black, pixelsPerDip);

    /// <summary>将钢筋形状以白色背景渲染为PNG字节。</summary>
    public static byte[] RenderPng(RebarShapeModel shape, int width, int height)
    {
      if (shape == null) return null;
      // Report images use a smaller font and thinner stroke, and labels stay on by default.
      var sketch = new RebarSketch { Shape = shape, LabelFontSize = 11, StrokeThickness = 2.5, Width = width, Height = height };
      // Without Measure and Arrange, ActualWidth and ActualHeight stay zero and OnRender draws
      // nothing.
      sketch.Measure(new Size(width, height));
      sketch.Arrange(new Rect(0, 0, width, height));
      var visual = new DrawingVisual();
      using (DrawingContext context = visual.RenderOpen())
        context.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
      // Twice the pixels at 192 DPI keeps the image the same size in device-independent pixels
      // while doubling its sharpness.
      var bitmap = new RenderTargetBitmap(width * 2, height * 2, 192, 192, PixelFormats.Pbgra32);
      // The white background is rendered first so the sketch is composited on top of it.
      bitmap.Render(visual);
      bitmap.Render(sketch);
      var encoder = new PngBitmapEncoder();
      encoder.Frames.Add(BitmapFrame.Create(bitmap));
      using (var stream = new MemoryStream())
      {
        encoder.Save(stream);
        return stream.ToArray();
      }
    }
  }
}
