/*
 * Lays act pages out as sheets stacked vertically with a fixed gap, and draws every page item in
 * page units under a zoom transform. It also hit-tests the mouse against items that carry a
 * target. Show supplies the pages and the measurer, and until a measurer is set only the
 * background is painted. Hover state lives in the control and is cleared by Show and on mouse
 * leave, while ActiveTarget is set from outside; both only change highlighting. A click on a
 * target raises TargetClicked, and OffsetOf turns a target into a vertical pixel offset within the
 * control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PEActs;

namespace PEActsView
{
    /// <summary>Показва готовите листове на акта и отбелязва полетата, върху които може да се щракне.</summary>
    public sealed class ActPagesPresenter : FrameworkElement
    {
        /// <summary>
        /// Brushes and pens are frozen once and shared by every instance and every render pass.
        /// </summary>
        static readonly Brush CanvasBrush = Frozen(Color.FromRgb(233, 237, 243));
        static readonly Brush ShadowBrush = Frozen(Color.FromArgb(38, 28, 36, 51));
        static readonly Brush InkBrush = Frozen(Color.FromRgb(28, 36, 51));
        static readonly Brush ValueBrush = Frozen(Color.FromRgb(43, 87, 151));
        static readonly Brush EmptyBrush = Frozen(Color.FromRgb(169, 177, 189));
        static readonly Brush MutedBrush = Frozen(Color.FromRgb(107, 116, 128));
        static readonly Brush HoverBrush = Frozen(Color.FromArgb(36, 43, 87, 151));
        static readonly Brush ActiveBrush = Frozen(Color.FromArgb(56, 217, 130, 43));
        static readonly Pen PagePen = FrozenPen(Color.FromRgb(201, 209, 219), 1, false);
        static readonly Pen SketchPen = FrozenPen(Color.FromRgb(154, 180, 214), 1, true);
        /// <summary>
        /// Gap is in device-independent pixels and is not scaled by zoom; it separates the pages
        /// from each other and from the control's edges.
        /// </summary>
        const double Gap = 18;

        PdfTextMeasurerAdapter _measurer;
        IList<ActPage> _pages = new List<ActPage>();
        double _zoom = 1.25;
        string _hoverTarget;
        string _activeTarget;

        public ActPagesPresenter()
        {
            SnapsToDevicePixels = true;
            Cursor = Cursors.Arrow;
        }

        /// <summary>Мащаб на показване, ограничен между 0,5 и 4.</summary>
        public double Zoom
        {
            get { return _zoom; }
            set
            {
                // Clamps the value, so 5 becomes 4 and 0.2 becomes 0.5. Measure is invalidated as
                // well because the desired size grows with zoom.
                _zoom = Math.Max(.5, Math.Min(4, value));
                InvalidateMeasure();
                InvalidateVisual();
            }
        }

        /// <summary>Целта, чието поле е осветено.</summary>
        public string ActiveTarget
        {
            get { return _activeTarget; }
            set { if (_activeTarget != value) { _activeTarget = value; InvalidateVisual(); } }
        }

        /// <summary>Показва дадените листове на акта.</summary>
        public void Show(IList<ActPage> pages, PdfTextMeasurerAdapter measurer)
        {
            // A null list becomes an empty one, so layout and hit testing can loop without checks.
            // The hover target is dropped because it may not exist on the new pages, while the
            // active target is kept.
            _pages = pages ?? new List<ActPage>();
            _measurer = measurer;
            _hoverTarget = null;
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>Вертикално отместване на първия елемент с дадената цел; -1, ако такъв няма.</summary>
        public double OffsetOf(string target)
        {
            // Returns the first match in page order. For example, Y 100 on the second page at zoom
            // 1.25 gives 1088.3625 + 125 = 1213.3625.
            for (int i = 0; i < _pages.Count; i++)
                foreach (ActPageItem it in _pages[i].Items)
                    if (it.Target == target)
                        return PageTop(i) + it.Y * _zoom;
            return -1;
        }

        /// <summary>
        /// Pages are 595.28 by 841.89 page units; at zoom 1.25, PageTop(1) is 18 + (1052.3625 + 18)
        /// = 1088.3625. PageLeft centres the sheet when the control is wider than it and otherwise
        /// holds it at Gap; a width of 1000 at zoom 1 gives 202.36.
        /// </summary>
        double PageTop(int index) { return Gap + index * (ActLayout.PageHeight * _zoom + Gap); }
        double PageLeft { get { return Math.Max(Gap, (ActualWidth - ActLayout.PageWidth * _zoom) / 2); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            // At least one page of height is always reserved, so an empty control keeps a
            // sheet-sized extent. Two pages at zoom 1 ask for 631.28 by 1737.78.
            int count = Math.Max(1, _pages.Count);
            return new Size(ActLayout.PageWidth * _zoom + Gap * 2, Gap + count * (ActLayout.PageHeight * _zoom + Gap));
        }

        protected override void OnRender(DrawingContext context)
        {
            context.DrawRectangle(CanvasBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));
            // Text cannot be aligned without a measurer, so only the background is painted.
            if (_measurer == null)
                return;
            // Segoe UI is used when the theme resource is missing or is not a FontFamily.
            FontFamily family = TryFindResource("PE.Font.Text") as FontFamily ?? new FontFamily("Segoe UI");
            Typeface regular = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            Typeface bold = new Typeface(family, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            for (int p = 0; p < _pages.Count; p++)
            {
                Rect page = new Rect(PageLeft, PageTop(p), ActLayout.PageWidth * _zoom, ActLayout.PageHeight * _zoom);
                // The shadow is a copy of the sheet rectangle offset by 3 pixels, drawn first so
                // the sheet covers most of it.
                context.DrawRectangle(ShadowBrush, null, new Rect(page.X + 3, page.Y + 3, page.Width, page.Height));
                context.DrawRectangle(Brushes.White, PagePen, page);
                // Translate is pushed before scale, so item coordinates in page units are scaled
                // first and then moved onto the sheet. The two pops below must match these two
                // pushes.
                context.PushTransform(new TranslateTransform(page.X, page.Y));
                context.PushTransform(new ScaleTransform(_zoom, _zoom));
                foreach (ActPageItem item in _pages[p].Items)
                    DrawItem(context, item, regular, bold, family, pixelsPerDip);
                context.Pop();
                context.Pop();
            }
        }

        void DrawItem(DrawingContext context, ActPageItem item, Typeface regular, Typeface bold, FontFamily family, double pixelsPerDip)
        {
            // Items without a target are never highlighted, and active wins over hover when both
            // match.
            bool isHover = item.Target != null && item.Target == _hoverTarget;
            bool isActive = item.Target != null && item.Target == _activeTarget;
            switch (item.Kind)
            {
                case ActItemKind.Text:
                    // The highlight sits under the text and is widened by 1.5 units on each side.
                    if (isActive || isHover)
                        context.DrawRectangle(isActive ? ActiveBrush : HoverBrush, null, new Rect(item.X - 1.5, item.Y - 1, item.Width + 3, item.Height));
                    if (!string.IsNullOrEmpty(item.Text))
                    {
                        // Any style other than Value, Empty or Muted falls back to the ink brush.
                        Brush brush = item.Style == ActTextStyle.Value ? ValueBrush : item.Style == ActTextStyle.Empty ? EmptyBrush : item.Style == ActTextStyle.Muted ? MutedBrush : InkBrush;
                        FormattedText text = new FormattedText(item.Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, item.Bold ? bold : regular, item.Size, brush, pixelsPerDip);
                        // The text is shifted so that its baseline lands at item.Y plus the
                        // measurer's ascent, which is the PDF layout's baseline, instead of at
                        // WPF's own baseline.
                        context.DrawText(text, new Point(item.X, item.Y + _measurer.Ascent(item.Size, item.Bold) - text.Baseline));
                    }
                    break;
                case ActItemKind.Line:
                    context.DrawLine(new Pen(InkBrush, item.Weight), new Point(item.X, item.Y), new Point(item.X2, item.Y2));
                    break;
                case ActItemKind.Frame:
                    Rect rect = new Rect(item.X, item.Y, item.Width, item.Height);
                    // A box with a positive weight is drawn as an outline and never highlighted; a
                    // weightless box appears only as a highlight.
                    if (item.Weight > 0)
                        context.DrawRectangle(null, new Pen(InkBrush, item.Weight), rect);
                    else if (isActive || isHover)
                        context.DrawRectangle(isActive ? ActiveBrush : HoverBrush, null, rect);
                    break;
                case ActItemKind.Sketch:
                    DrawSketch(context, item, family, pixelsPerDip, isHover, isActive);
                    break;
            }
        }

        void DrawSketch(DrawingContext context, ActPageItem item, FontFamily family, double pixelsPerDip, bool isHover, bool isActive)
        {
            Rect rect = new Rect(item.X, item.Y, item.Width, item.Height);
            if (item.Sketch != null)
            {
                // The sketch is scaled uniformly to fit the item's width, and the clip cuts off
                // anything taller than the item. The three pops undo the clip, the translate and
                // the scale.
                double scale = item.Width / item.Sketch.Width;
                context.PushClip(new RectangleGeometry(rect));
                context.PushTransform(new TranslateTransform(item.X, item.Y));
                context.PushTransform(new ScaleTransform(scale, scale));
                SketchRenderer.Draw(new PEDetailView.WpfDetailCanvas(context, family, pixelsPerDip), item.Sketch);
                context.Pop();
                context.Pop();
                context.Pop();
            }
            if (item.Target != null)
            {
                // Only targeted sketches get the dashed frame; its fill is null when the sketch is
                // neither active nor hovered.
                context.DrawRectangle(isActive ? ActiveBrush : (isHover ? HoverBrush : null), SketchPen, rect);
                // A missing or empty sketch shows a centred prompt inside the frame.
                if (item.Sketch == null || item.Sketch.Shapes.Count == 0)
                {
                    FormattedText hint = new FormattedText("Щракнете, за да начертаете скицата", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 9, MutedBrush, pixelsPerDip);
                    context.DrawText(hint, new Point(rect.X + (rect.Width - hint.Width) / 2, rect.Y + (rect.Height - hint.Height) / 2));
                }
            }
        }

        /// <summary>Открива целта под курсора; текстовите полета имат предимство пред останалите.</summary>
        string TargetAt(Point pixel)
        {
            for (int p = 0; p < _pages.Count; p++)
            {
                // The pixel is converted to page units for each page in turn. The sheets do not
                // overlap, so the first sheet that contains the point decides the result.
                double x = (pixel.X - PageLeft) / _zoom;
                double y = (pixel.Y - PageTop(p)) / _zoom;
                if (x < 0 || y < 0 || x > ActLayout.PageWidth || y > ActLayout.PageHeight)
                    continue;
                string skeletonTarget = null;
                foreach (ActPageItem item in _pages[p].Items)
                {
                    // Items are hit with a margin of 2 units horizontally and 1 unit vertically.
                    if (item.Target == null || x < item.X - 2 || x > item.X + item.Width + 2 || y < item.Y - 1 || y > item.Y + item.Height + 1)
                        continue;
                    // A text item returns at once. Other kinds are remembered, and the last one
                    // matched is used only when no text item lies under the point.
                    if (item.Kind == ActItemKind.Text)
                        return item.Target;
                    skeletonTarget = item.Target;
                }
                return skeletonTarget;
            }
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string target = TargetAt(e.GetPosition(this));
            // Repaints only when the target under the cursor changes.
            if (target == _hoverTarget)
                return;
            _hoverTarget = target;
            Cursor = target != null ? Cursors.Hand : Cursors.Arrow;
            InvalidateVisual();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (_hoverTarget != null)
            {
                _hoverTarget = null;
                InvalidateVisual();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            string target = TargetAt(e.GetPosition(this));
            // The event is marked handled only when a target was hit and a handler is attached.
            if (target != null && TargetClicked != null)
            {
                TargetClicked(target);
                e.Handled = true;
            }
        }

        /// <summary>Целта, върху която е щракнато.</summary>
        public event Action<string> TargetClicked;

        static Brush Frozen(Color color) { SolidColorBrush brush = new SolidColorBrush(color); brush.Freeze(); return brush; }

        static Pen FrozenPen(Color color, double thickness, bool dashed)
        {
            Pen pen = new Pen(Frozen(color), thickness);
            if (dashed)
                pen.DashStyle = DashStyles.Dash;
            pen.Freeze();
            return pen;
        }
    }
}
