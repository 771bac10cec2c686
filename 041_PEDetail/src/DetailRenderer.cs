/*
 * Renders a whole detail document onto an ISketchCanvas in layers: first the sheet frame and title
 * block, then every view with its shapes and fragment marks, then the material legend, so later
 * layers paint over earlier ones. DrawShape is the single dispatcher that views, fragments and
 * block inserts all go through; it maps model points to paper millimetres with a DetailTransform
 * and hands each shape kind to its own drawing routine. Every text size is a nominal height that
 * is multiplied by EmFactor before it is measured or drawn. Layout helpers such as FrameBounds,
 * ViewFrame, DimensionLine, Wrap, BlockLines and LegendItems are public and draw nothing, so they
 * return the same geometry the renderer uses. The class holds no state and works only from the
 * document and canvas passed in.
 */
using System;
using System.Collections.Generic;
using PEActs;

namespace PEDetail {
    public static class DetailRenderer {
        /// <summary>
        /// Multiplier from a nominal text height to the em size passed to MeasureText and DrawText;
        /// a 2.8 mm value is drawn at 3.92.
        /// </summary>
        public const double EmFactor = 1.4;
        /// <summary>
        /// Colour for fragment frames, the marks on their source view, fragment labels and the
        /// names of fragment views.
        /// </summary>
        public const string Accent = "#C0392B";
        public const string Ink = "#111111";
        /// <summary>
        /// Grey used only for the small captions in the title block cells.
        /// </summary>
        private const string Muted = "#555555";
        private const double TitleSize = 4.2;
        private const double TitleScaleSize = 3.2;
        // Таблицата е с фиксиран размер: размерите са в милиметра на хартията
        // и не следват размера на листа.
        public const double TitleBlockWidth = 170;
        public const double TitleBlockHeight = 46;
        /// <summary>
        /// Nominal height of legend entries; with EmFactor it gives an em of 3.22 and a line pitch
        /// of 3.864.
        /// </summary>
        private const double LegendTextSize = 2.3;
        /// <summary>
        /// Screen drawing of the whole document with nothing skipped.
        /// </summary>
        public static void Draw(ISketchCanvas canvas, DetailDocumentModel document) {
            Draw(canvas, document, null);
        }

        public static void Draw(ISketchCanvas canvas, DetailDocumentModel document, ICollection<DetailShape> skip) {
            Draw(canvas, document, skip, false);
        }

        /// <summary>
        /// Paints in layers: sheet first, then views in document order, legend last, so later views
        /// and the legend cover earlier content where they overlap. forPrint switches the per-shape
        /// test from IsVisible to IsPrinted.
        /// </summary>
        public static void Draw(ISketchCanvas canvas, DetailDocumentModel document, ICollection<DetailShape> skip, bool forPrint) {
            DrawSheet(canvas, document);
            foreach (DetailView view in document.Views)
                DrawView(canvas, document, view, skip, forPrint);
            DrawLegend(canvas, document);
        }
        // Рамката е на 20 mm отляво и на 5 mm от останалите краища на хартията.
        public static SketchBounds FrameBounds(DetailSheet sheet) {
            // For a 297 × 210 sheet this gives left 20, top 5, right 292 and bottom 205.
            return new SketchBounds {
                Left = 20,
                Top = 5,
                Right = sheet.Width - 5,
                Bottom = sheet.Height - 5
            };
        }

        /// <summary>
        /// Anchors the block to the bottom-right corner of the frame. Its width is capped at the
        /// frame width while its height stays 46, so on a 150 mm wide sheet the frame is 125 wide
        /// and the block becomes 125 × 46.
        /// </summary>
        public static SketchBounds TitleBlockBounds(DetailSheet sheet) {
            SketchBounds frame = FrameBounds(sheet);
            double width = Math.Min(TitleBlockWidth, frame.Width);
            return new SketchBounds {
                Left = frame.Right - width,
                Top = frame.Bottom - TitleBlockHeight,
                Right = frame.Right,
                Bottom = frame.Bottom
            };
        }

        /// <summary>
        /// Builds one closed four-corner figure from the top-left corner through top-right and
        /// bottom-right. It is shared by the sheet frame, the title block, view clips, fragment
        /// frames and swatches.
        /// </summary>
        private static SketchPath Rectangle(SketchBounds bounds) {
            SketchPath path = new SketchPath();
            SketchFigure figure = path.Begin(new SketchPoint(bounds.Left, bounds.Top));
            figure.LineTo(new SketchPoint(bounds.Right, bounds.Top));
            figure.LineTo(new SketchPoint(bounds.Right, bounds.Bottom));
            figure.LineTo(new SketchPoint(bounds.Left, bounds.Bottom));
            figure.IsClosed = true;
            return path;
        }

        /// <summary>
        /// Frame and title block are each drawn only when their sheet flag is set; the frame is
        /// stroked at 0.5 with no fill, so it never hides views.
        /// </summary>
        public static void DrawSheet(ISketchCanvas canvas, DetailDocumentModel document) {
            DetailSheet sheet = document.Sheet;
            if (sheet.Frame)
                canvas.DrawPath(Rectangle(FrameBounds(sheet)), Ink, 0.5, SketchDash.Solid);
            if (sheet.TitleBlock)
                DrawTitleBlock(canvas, document);
        }

        // Мащабите на изгледите за графата, без повторения; хартиените изгледи
        // нямат чертожен мащаб.
        public static string ScalesText(DetailDocumentModel document) {
            // Keeps first-appearance order, so views at 1:10, 1:5 and 1:10 give "1:10 / 1:5". With
            // only paper views the result is empty and the scale cell shows just its caption.
            List<string> scales = new List<string>();
            foreach (DetailView view in document.Views)
                if (!view.Paper) {
                    string scale = "1:" + SketchText.Number(view.Scale);
                    if (!scales.Contains(scale))
                        scales.Add(scale);
                }
            return String.Join(" / ", scales.ToArray());
        }

        /// <summary>
        /// Lays out three bands inside the 46 mm block: a 12 mm band split into object and author,
        /// a 22 mm band for the drawing name, and a 12 mm band of five cells. Horizontal positions
        /// scale by k when the block is narrower than 170; heights and text sizes never scale.
        /// </summary>
        private static void DrawTitleBlock(ISketchCanvas canvas, DetailDocumentModel document) {
            DetailSheet sheet = document.Sheet;
            SketchBounds frame = TitleBlockBounds(sheet);
            // k is 1 at full width; in the 125 mm case it is about 0.735, so the split at 110
            // moves to about 80.9.
            double k = frame.Width / TitleBlockWidth;
            SketchPath path = new SketchPath();
            double row1 = frame.Top + 12;
            double row2 = frame.Top + 34;
            // Filled white so the block hides any view geometry beneath it; the inner rules are
            // gathered in path and stroked once at the end, thinner than the border.
            canvas.DrawPath(Rectangle(frame), Ink, 0.5, SketchDash.Solid, "#FFFFFF");
            path.Begin(new SketchPoint(frame.Left, row1)).LineTo(new SketchPoint(frame.Right, row1));
            path.Begin(new SketchPoint(frame.Left, row2)).LineTo(new SketchPoint(frame.Right, row2));
            double xSplit = frame.Left + 110 * k;
            path.Begin(new SketchPoint(xSplit, frame.Top)).LineTo(new SketchPoint(xSplit, row1));
            Cell(canvas, "ОБЕКТ", sheet.Object, frame.Left, frame.Top, xSplit - frame.Left, 12, 2.8, false);
            Cell(canvas, "ИЗРАБОТИЛ", sheet.Author, xSplit, frame.Top, frame.Right - xSplit, 12, 2.8, false);
            Label(canvas, "ЧЕРТЕЖ", frame.Left, row1);
            // An empty drawing name on the sheet falls back to the document title.
            string drawing = String.IsNullOrEmpty(sheet.Drawing) ? document.Title : sheet.Drawing;
            bool hasSubtitle = !String.IsNullOrEmpty(sheet.Subtitle);
            // With a subtitle the name baseline moves up from 13.5 to 11 mm below the band top,
            // which leaves room for the subtitle baseline at 17.5.
            Centered(canvas, drawing, frame.Left, frame.Right, row1 + (hasSubtitle ? 11 : 13.5), TitleSize, true);
            if (hasSubtitle)
                Centered(canvas, sheet.Subtitle, frame.Left, frame.Right, row1 + 17.5, 2.8, false);
            // The five widths add up to 170, so for any k the last cell ends exactly at the right
            // edge of the block.
            double[] widths = { 45, 45, 25, 30, 25 };
            String[] labels = { "ЧАСТ", "МАЩАБ", "ФОРМАТ", "ДАТА", "ЧЕРТЕЖ №" };
            String[] values = { sheet.Part, ScalesText(document), FormatText(sheet), sheet.Date, sheet.Number };
            double x = frame.Left;
            for (int i = 0; i < widths.Length; i++) {
                double w = widths[i] * k;
                // The first cell gets no left rule because the outer border already draws that
                // edge.
                if (i > 0)
                    path.Begin(new SketchPoint(x, row2)).LineTo(new SketchPoint(x, frame.Bottom));
                Cell(canvas, labels[i], values[i], x, row2, w, 12, 3, true);
                x += w;
            }
            canvas.DrawPath(path, Ink, 0.25, SketchDash.Solid);
        }

        private static string FormatText(DetailSheet sheet) {
            // Latin A is replaced by Cyrillic capital A (U+0410), so "A3" prints with the Cyrillic
            // letter; a null format counts as empty.
            string kind = (sheet.Format ?? String.Empty).Replace('A', '\u0410');
            // An empty or "Custom" format falls back to the sheet width and height joined by " ×
            // ".
            if (!String.IsNullOrEmpty(kind) && kind != "Custom")
                return kind;
            return SketchText.Number(sheet.Width) + " × " + SketchText.Number(sheet.Height);
        }

        private static void Label(ISketchCanvas canvas, string text, double x, double y) {
            // The caption sits 1.5 mm right of and 3 mm below the cell's top-left corner.
            canvas.DrawText(text, new SketchPoint(x + 1.5, y + 3.0), 1.6 * EmFactor, 0, false, Muted);
        }

        /// <summary>
        /// The value is centred with its baseline 2.8 mm above the cell bottom and shortened to the
        /// cell width less 3 mm; an empty value leaves only the caption.
        /// </summary>
        private static void Cell(ISketchCanvas canvas, string label, string value, double x, double y, double width, double height, double size, bool bold) {
            Label(canvas, label, x, y);
            if (!String.IsNullOrEmpty(value))
                Centered(canvas, Fit(canvas, value, size, bold, width - 3.0), x, x + width, y + height - 2.8, size, bold);
        }

        // Понякога стойността е по-широка от клетката; скъсяването е
        // по-добре от препокриване.
        private static string Fit(ISketchCanvas canvas, string text, double size, bool bold, double width) {
            // Text that already fits is returned unchanged, without an ellipsis.
            if (canvas.MeasureText(text, size * EmFactor, bold) <= width)
                return text;
            // Drops one character at a time while the text plus ellipsis is still too wide. At
            // least one character is always kept, so in a very narrow cell the result can still be
            // wider than the cell.
            while (text.Length > 1 && canvas.MeasureText(text + "…", size * EmFactor, bold) > width)
                text = text.Substring(0, text.Length - 1);
            return text + "…";
        }

        /// <summary>
        /// Centres by measured width around the midpoint of left and right; null or empty text
        /// draws nothing.
        /// </summary>
        private static void Centered(ISketchCanvas canvas, string text, double left, double right, double baseline, double size, bool bold) {
            if (String.IsNullOrEmpty(text))
                return;
            double em = size * EmFactor;
            double width = canvas.MeasureText(text, em, bold);
            canvas.DrawText(text, new SketchPoint((left + right) / 2 - width / 2, baseline), em, 0, bold, Ink);
        }

        /// <summary>
        /// The fragment's clip region is given in model coordinates; mapping it through the
        /// fragment's own transform gives the enlarged frame where the fragment is placed.
        /// </summary>
        public static SketchPath FragmentFrame(DetailView fragment) {
            DetailTransform transform = DetailTransform.ForView(fragment);
            SketchBounds region = fragment.ClipBounds;
            return Rectangle(SketchBounds.FromPoints(
                transform.Apply(new SketchPoint(region.Left, region.Top)),
                transform.Apply(new SketchPoint(region.Right, region.Bottom))));
        }

        /// <summary>
        /// Maps the same region through the source view's transform instead, which marks on the
        /// source where the fragment was taken from.
        /// </summary>
        public static SketchPath FragmentMark(DetailView source, DetailView fragment) {
            DetailTransform transform = DetailTransform.ForView(source);
            SketchBounds region = fragment.ClipBounds;
            return Rectangle(SketchBounds.FromPoints(
                transform.Apply(new SketchPoint(region.Left, region.Top)),
                transform.Apply(new SketchPoint(region.Right, region.Bottom))));
        }

        /// <summary>
        /// Screen drawing of a single view with nothing skipped.
        /// </summary>
        public static void DrawView(ISketchCanvas canvas, DetailDocumentModel document, DetailView view) {
            DrawView(canvas, document, view, null);
        }

        public static void DrawView(ISketchCanvas canvas, DetailDocumentModel document, DetailView view, ICollection<DetailShape> skip) {
            DrawView(canvas, document, view, skip, false);
        }

        /// <summary>
        /// A shape is drawn when the document reports it visible (screen) or printed (print) and it
        /// is not in skip; a null skip excludes nothing.
        /// </summary>
        private static bool IsShown(DetailDocumentModel document, DetailShape shape, ICollection<DetailShape> skip, bool forPrint) {
            return (forPrint ? document.IsPrinted(shape) : document.IsVisible(shape))
                && (skip == null || !skip.Contains(shape));
        }

        /// <summary>
        /// Order within a view: borrowed source geometry for fragments, then the view's own shapes,
        /// then marks for fragments taken from this view, then the title on top.
        /// </summary>
        public static void DrawView(ISketchCanvas canvas, DetailDocumentModel document, DetailView view, ICollection<DetailShape> skip, bool forPrint) {
            DetailTransform transform = DetailTransform.ForView(view);
            // Фрагментът чертае геометрията на изгледа-източник, изрязана в рамката си.
            if (view.IsFragment) {
                // When the source view cannot be found, only the dotted frame of the fragment is
                // drawn.
                DetailView source = document.FindView(view.Source);
                SketchPath frame = FragmentFrame(view);
                if (source != null) {
                    canvas.PushClip(frame);
                    // Only shapes flagged as geometry are borrowed, so annotations of the source
                    // view are not repeated. They are drawn with the fragment's transform, which
                    // enlarges them.
                    foreach (DetailShape shape in source.Shapes)
                        if (shape.IsGeometry && IsShown(document, shape, skip, forPrint))
                            DrawShape(canvas, document, shape, transform, 0);
                    canvas.PopClip();
                }
                canvas.DrawPath(frame, Accent, 0.2, SketchDash.Dotted);
            }
            // Only non-fragment views with a frame clip their own shapes. The clip is the fixed
            // frame, so ViewFrame ignores the empty content bounds passed here.
            bool clipped = !view.IsFragment && view.HasFrame;
            if (clipped)
                canvas.PushClip(Rectangle(ViewFrame(view, SketchBounds.Empty)));
            foreach (DetailShape shape in view.Shapes)
                if (IsShown(document, shape, skip, forPrint))
                    DrawShape(canvas, document, shape, transform, 0);
            if (clipped)
                canvas.PopClip();
            // Looks through all views for fragments whose Source is this view's Id. The marks are
            // drawn after the clip is removed, so the view frame does not cut them.
            foreach (DetailView fragment in document.Views)
                if (fragment.IsFragment && fragment.Source == view.Id) {
                    SketchPath mark = FragmentMark(view, fragment);
                    canvas.DrawPath(mark, Accent, 0.2, SketchDash.Dotted);
                    if (!String.IsNullOrEmpty(fragment.Label)) {
                        // The label goes 1.2 mm right of the mapped bottom-right corner of the
                        // fragment region.
                        SketchPoint at = transform.Apply(new SketchPoint(fragment.ClipBounds.Right, fragment.ClipBounds.Bottom));
                        canvas.DrawText(fragment.Label, at.Offset(1.2, 0), 3.4 * EmFactor, 0, true, Accent);
                    }
                }
            DrawViewTitle(canvas, view);
        }

        /// <summary>
        /// Returns a view's rectangle on paper in one of three ways. A fragment uses its mapped
        /// clip region, and a framed view uses its frame offset from the view origin. Any other
        /// view uses its content bounds grown by 4 mm on each side. With empty content a default
        /// box is used: a view at (100, 50) gives (96, 46) to (170, 95).
        /// </summary>
        public static SketchBounds ViewFrame(DetailView view, SketchBounds content) {
            if (view.IsFragment) {
                DetailTransform transform = DetailTransform.ForView(view);
                SketchBounds region = view.ClipBounds;
                return SketchBounds.FromPoints(
                    transform.Apply(new SketchPoint(region.Left, region.Top)),
                    transform.Apply(new SketchPoint(region.Right, region.Bottom)));
            }
            if (view.HasFrame) {
                double left = view.X + view.FrameX;
                double top = view.Y + view.FrameY;
                return new SketchBounds {
                    Left = left,
                    Top = top,
                    Right = left + view.FrameWidth,
                    Bottom = top + view.FrameHeight
                };
            }
            if (content.IsEmpty)
                return new SketchBounds { Left = view.X - 4, Top = view.Y - 4, Right = view.X + 70, Bottom = view.Y + 45 };
            // Including the origin keeps the view anchor inside the frame even when all content
            // lies to one side of it.
            content.Include(new SketchPoint(view.X, view.Y));
            return new SketchBounds {
                Left = content.Left - 4,
                Top = content.Top - 4,
                Right = content.Right + 4,
                Bottom = content.Bottom + 4
            };
        }

        /// <summary>
        /// Title offsets are relative to the view origin, so moving the view also moves its title.
        /// </summary>
        public static SketchPoint TitleOrigin(DetailView view) {
            return new SketchPoint(view.X + view.TitleX, view.Y + view.TitleY);
        }

        /// <summary>
        /// No title is drawn for paper views, for views with ShowTitle off or for an empty name.
        /// The scale text starts 8 mm after the measured width of the bold name, on the same
        /// baseline and at a smaller size.
        /// </summary>
        public static void DrawViewTitle(ISketchCanvas canvas, DetailView view) {
            if (view.Paper || !view.ShowTitle || String.IsNullOrEmpty(view.Name))
                return;
            SketchPoint anchor = TitleOrigin(view);
            double size = TitleSize * EmFactor;
            string color = view.IsFragment ? Accent : Ink;
            canvas.DrawText(view.Name, anchor, size, 0, true, color);
            double scaleSize = TitleScaleSize * EmFactor;
            canvas.DrawText(view.ScaleText,
                            anchor.Offset(canvas.MeasureText(view.Name, size, true) + 8, 0),
                            scaleSize, 0, false, Ink);
        }

        /// <summary>
        /// Central dispatcher for one shape, where transform maps shape points to paper
        /// coordinates. Shapes with fewer points than DetailGeometry.MinimumPoints gives for their
        /// kind are skipped; the cases below read Points[0] and Points[1] directly and rely on this
        /// check.
        /// </summary>
        public static void DrawShape(ISketchCanvas canvas, DetailDocumentModel document, DetailShape shape, DetailTransform transform, int depth) {
            if (shape.Points.Count < DetailGeometry.MinimumPoints(shape.Kind))
                return;
            switch (shape.Kind) {
                case DetailShapeKind.Line:
                case DetailShapeKind.Polyline:
                case DetailShapeKind.Rectangle:
                case DetailShapeKind.Ellipse:
                case DetailShapeKind.Arc:
                case DetailShapeKind.Band:
                    DrawContour(canvas, document, shape, transform);
                    return;
                case DetailShapeKind.Text:
                    DrawText(canvas, shape, transform.Apply(shape.Points[0]));
                    return;
                case DetailShapeKind.TextBlock:
                    DrawTextBlock(canvas, shape, transform.Apply(shape.Points[0]));
                    return;
                case DetailShapeKind.Dimension:
                    DrawDimension(canvas, document, shape, transform);
                    return;
                case DetailShapeKind.Level:
                    DrawLevel(canvas, shape, transform.Apply(shape.Points[0]));
                    return;
                case DetailShapeKind.Leader:
                    DrawLeader(canvas, shape, transform.Apply(shape.Points[0]), transform.Apply(shape.Points[1]));
                    return;
                case DetailShapeKind.Position:
                    DrawPosition(canvas, document, shape, transform.Apply(shape.Points[0]), transform.Apply(shape.Points[1]));
                    return;
                case DetailShapeKind.Slope:
                    DrawSlope(canvas, shape, transform.Apply(shape.Points[0]), transform.Apply(shape.Points[1]));
                    return;
                case DetailShapeKind.BreakLine:
                    DrawBreakLine(canvas, shape, transform.Apply(shape.Points[0]), transform.Apply(shape.Points[1]));
                    return;
                // Inserts draw a block's shapes with the insert's own transform combined with the
                // current one. Expansion stops when the block is missing or depth exceeds 4, so at
                // most five nested insert levels are expanded and a block that contains itself
                // cannot recurse without end.
                case DetailShapeKind.Insert: {
                    DetailBlock block = document.FindBlock(shape.Block);
                    if (block == null || depth > 4)
                        return;
                    DetailTransform inner = transform.Then(DetailTransform.ForInsert(shape));
                    foreach (DetailShape child in block.Shapes)
                        DrawShape(canvas, document, child, inner, depth + 1);
                    return;
                }
            }
        }

        /// <summary>
        /// Closed contours get their fill first, then the hatch pattern, then the outline, so the
        /// outline stays on top. A linked material overrides fill and pattern only when it sets
        /// them, but it always supplies the hatch colour (PatternColor, or else its Stroke) and the
        /// pattern scale.
        /// </summary>
        private static void DrawContour(ISketchCanvas canvas, DetailDocumentModel document, DetailShape shape, DetailTransform transform) {
            SketchPath outline = transform.Apply(DetailGeometry.Outline(shape));
            DetailMaterial material = document.FindMaterial(shape.Material);
            string stroke = shape.Stroke;
            double weight = shape.Weight;
            if (shape.IsClosedContour) {
                string fill = shape.Fill;
                DetailPattern pattern = shape.Pattern;
                string hatch = shape.Stroke;
                double scale = 1.0;
                if (material != null) {
                    if (!String.IsNullOrEmpty(material.Fill))
                        fill = material.Fill;
                    if (material.Pattern != DetailPattern.None)
                        pattern = material.Pattern;
                    hatch = String.IsNullOrEmpty(material.PatternColor) ? material.Stroke : material.PatternColor;
                    scale = material.PatternScale;
                    // Лентата всъщност е сечение: цветът и дебелината са на сечението.
                    if (shape.Kind == DetailShapeKind.Band) {
                        stroke = material.Stroke;
                        weight = material.Weight;
                    }
                }
                if (!String.IsNullOrEmpty(fill))
                    canvas.DrawPath(outline, null, 0, SketchDash.Solid, fill);
                DetailPatterns.Draw(canvas, outline, pattern, hatch, scale);
            }
            canvas.DrawPath(outline, stroke, weight, shape.Dash);
            // Each arrow follows its end segment: the start arrow points from the second point
            // toward the first, and the end arrow from the next-to-last point toward the last.
            // Arrows use the shape's own stroke and weight.
            if (shape.Kind == DetailShapeKind.Line || (shape.Kind == DetailShapeKind.Polyline && !shape.Closed)) {
                IList<SketchPoint> points = transform.Apply(shape.Points);
                if (shape.StartArrow)
                    DrawArrow(canvas, points[1], points[0], shape.Stroke, shape.Weight);
                if (shape.EndArrow)
                    DrawArrow(canvas, points[points.Count - 2], points[points.Count - 1], shape.Stroke, shape.Weight);
            }
        }

        /// <summary>
        /// Draws a filled triangle with no outline. Its length is the larger of 2.2 and 7 × weight,
        /// and each half of its base is 0.28 of that length; weight 0.5 gives a 3.5 mm head 1.96 mm
        /// wide. A zero-length direction draws nothing.
        /// </summary>
        private static void DrawArrow(ISketchCanvas canvas, SketchPoint from, SketchPoint tip, string color, double weight) {
            double length = from.DistanceTo(tip);
            if (length < 0.000001)
                return;
            double head = Math.Max(2.2, weight * 7);
            double dx = (tip.X - from.X) / length;
            double dy = (tip.Y - from.Y) / length;
            SketchPoint baseCenter = tip.Offset(-dx * head, -dy * head);
            double half = head * 0.28;
            SketchPath path = new SketchPath();
            SketchFigure figure = path.Begin(tip);
            // The two base corners lie on either side of the axis along the perpendicular (−dy,
            // dx).
            figure.LineTo(baseCenter.Offset(-dy * half, dx * half));
            figure.LineTo(baseCenter.Offset(dy * half, -dx * half));
            figure.IsClosed = true;
            canvas.DrawPath(path, null, 0, SketchDash.Solid, color);
        }

        /// <summary>
        /// Each line of the text goes one line height (1.2 em) below the previous one. It is
        /// shifted left by all or half of its measured width for right or centre alignment. That
        /// position is then rotated about the anchor by the shape angle, so the whole block turns
        /// as one.
        /// </summary>
        private static void DrawText(ISketchCanvas canvas, DetailShape shape, SketchPoint anchor) {
            if (String.IsNullOrEmpty(shape.Text))
                return;
            double em = shape.Size * EmFactor;
            double lineHeight = em * 1.2;
            String[] lines = shape.Text.Split('\n');
            for (int i = 0; i < lines.Length; i++) {
                double width = canvas.MeasureText(lines[i], em, shape.Bold);
                double shift = shape.Align == SketchTextAlign.Center ? -width / 2
                             : shape.Align == SketchTextAlign.Right ? -width
                             : 0;
                SketchPoint at = DetailGeometry.Rotate(anchor.Offset(shift, i * lineHeight), anchor, shape.Angle);
                canvas.DrawText(lines[i], at, em, shape.Angle, shape.Bold, shape.Stroke);
            }
        }

        /// <summary>
        /// Greedy word wrap over paragraphs split on '\n'. A paragraph that fits is kept whole, and
        /// so is every paragraph when width is zero or less. Otherwise words are added while the
        /// candidate line still fits; a single word wider than width stays alone on its line and is
        /// never broken. Null text is treated as empty.
        /// </summary>
        public static List<string> Wrap(Func<string, double, bool, double> measure, string text, double em, bool bold, double width) {
            List<string> lines = new List<string>();
            foreach (string paragraph in (text ?? String.Empty).Split('\n'))
                if (width <= 0 || measure(paragraph, em, bold) <= width)
                    lines.Add(paragraph);
                else {
                    String current = String.Empty;
                    foreach (String word in paragraph.Split(' ')) {
                        String candidate = current.Length == 0 ? word : current + " " + word;
                        // Checking current.Length keeps an empty line from being emitted before an
                        // overlong first word.
                        if (current.Length > 0 && measure(candidate, em, bold) > width) {
                            lines.Add(current);
                            current = word;
                        }
                        else
                            current = candidate;
                    }
                    lines.Add(current);
                }
            return lines;
        }

        // Водещото число («1.» / «1)») и тирето се отделят от останалото,
        // за да започват следващите редове с отстъп след тях.
        private static string HangingPrefix(string paragraph) {
            // "12. Text" gives "12. ", "3) Text" gives "3) " and "– Text" gives "– ". "12.Text"
            // and "12." give no prefix, because a space must follow the mark.
            int digits = 0;
            while (digits < paragraph.Length && Char.IsDigit(paragraph[digits]))
                digits++;
            if (digits > 0 && digits + 1 < paragraph.Length && (paragraph[digits] == '.' || paragraph[digits] == ')') && paragraph[digits + 1] == ' ')
                return paragraph.Substring(0, digits + 2);
            if (paragraph.StartsWith("– ") || paragraph.StartsWith("- ") || paragraph.StartsWith("• "))
                return paragraph.Substring(0, 2);
            return String.Empty;
        }

        // Редовете на бележката с отстъпа им; отрицателен ключ е водещият префикс.
        public static List<KeyValuePair<double, string>> BlockLines(Func<string, double, bool, double> measure, DetailShape shape) {
            List<KeyValuePair<double, string>> lines = new List<KeyValuePair<double, string>>();
            double em = shape.Size * EmFactor;
            foreach (string paragraph in (shape.Text ?? String.Empty).Split('\n')) {
                // Paragraphs without a prefix wrap at the full width with zero indent.
                string prefix = HangingPrefix(paragraph);
                if (prefix.Length == 0) {
                    foreach (string line in Wrap(measure, paragraph, em, shape.Bold, shape.Width))
                        lines.Add(new KeyValuePair<double, string>(0, line));
                    continue;
                }
                // По-широкият от двете, за да е еднакъв отстъпът при номера с една и две цифри.
                double indent = Math.Max(measure(prefix, em, shape.Bold), measure("00. ", em, shape.Bold));
                bool first = true;
                // The wrap width is reduced by the indent. A zero or negative shape width passes
                // 0, which turns wrapping off.
                foreach (string line in Wrap(measure, paragraph.Substring(prefix.Length), em, shape.Bold,
                        shape.Width > 0 ? shape.Width - indent : 0)) {
                    // Wrap always returns at least one line, so each prefixed paragraph emits its
                    // prefix entry exactly once, just before its first text line.
                    if (first)
                        lines.Add(new KeyValuePair<double, string>(-indent, prefix));
                    lines.Add(new KeyValuePair<double, string>(indent, line));
                    first = false;
                }
            }
            return lines;
        }

        /// <summary>
        /// The first baseline starts 0.8 em below the top-left corner and each line steps 1.25 em.
        /// A prefix entry is drawn at the corner's x without advancing the baseline, so it shares
        /// the row with the indented line that follows it.
        /// </summary>
        private static void DrawTextBlock(ISketchCanvas canvas, DetailShape shape, SketchPoint corner) {
            double em = shape.Size * EmFactor;
            double lineHeight = em * 1.25;
            double baseline = corner.Y + em * 0.8;
            foreach (KeyValuePair<double, string> line in BlockLines(canvas.MeasureText, shape))
                if (line.Key < 0)
                    canvas.DrawText(line.Value, new SketchPoint(corner.X, baseline), em, 0, shape.Bold, shape.Stroke);
                else {
                    canvas.DrawText(line.Value, new SketchPoint(corner.X + line.Key, baseline), em, 0, shape.Bold, shape.Stroke);
                    baseline += lineHeight;
                }
        }

        // Последната точка задава мястото на размерната линия, останалите са опорите.
        public static List<SketchPoint> DimensionLine(IList<SketchPoint> points, bool aligned) {
            // n is the index of the target point and also the number of anchors. a0 and a1 are the
            // first and last anchors, and their difference sets the direction.
            int n = points.Count - 1;
            SketchPoint target = points[n];
            SketchPoint a0 = points[0];
            SketchPoint a1 = points[n - 1];
            double dx = a1.X - a0.X;
            double dy = a1.Y - a0.Y;
            List<SketchPoint> line = new List<SketchPoint>();
            // Non-aligned dimensions are horizontal or vertical. Equal y of the end anchors forces
            // horizontal and equal x forces vertical. Otherwise a target above or below the
            // anchors' bounding box means horizontal, left or right of it means vertical, and
            // inside it the larger extent wins. Anchors (0,0) and (100,0) with target (50,−20)
            // give line points (0,−20) and (100,−20).
            if (!aligned) {
                bool horizontal;
                if (Math.Abs(dy) < 0.000001)
                    horizontal = true;
                else if (Math.Abs(dx) < 0.000001)
                    horizontal = false;
                else {
                    SketchBounds contour = SketchBounds.Empty;
                    for (int i = 0; i < n; i++)
                        contour.Include(points[i]);
                    if (target.Y < contour.Top || target.Y > contour.Bottom)
                        horizontal = true;
                    else if (target.X < contour.Left || target.X > contour.Right)
                        horizontal = false;
                    else
                        horizontal = Math.Abs(dx) >= Math.Abs(dy);
                }
                for (int i = 0; i < n; i++)
                    line.Add(horizontal ? new SketchPoint(points[i].X, target.Y) : new SketchPoint(target.X, points[i].Y));
                return line;
            }
            // An aligned dimension projects each anchor onto the line through the target parallel
            // to a0→a1. Anchors (0,0) and (30,40) with target (10,0) give u = (0.6, 0.8) and s =
            // −6 and 44, so the line points are (6.4, −4.8) and (36.4, 35.2), 50 apart.
            double length = Math.Sqrt(dx * dx + dy * dy);
            // Coincident end anchors give no direction, so every line point collapses onto the
            // target.
            if (length < 0.000000001) {
                for (int i = 0; i < n; i++)
                    line.Add(target);
                return line;
            }
            double ux = dx / length;
            double uy = dy / length;
            for (int i = 0; i < n; i++) {
                double s = (points[i].X - target.X) * ux + (points[i].Y - target.Y) * uy;
                line.Add(target.Offset(ux * s, uy * s));
            }
            return line;
        }

        /// <summary>
        /// 1234.56 mm gives "1234,6" in millimetres, "123,5" in centimetres and "1,23" in metres.
        /// The "0.#" formats drop a trailing zero, so 1200 mm in centimetres prints "120", while
        /// metres always keep two decimals.
        /// </summary>
        public static string FormatLength(double millimeters, DetailUnits units) {
            // Десетичен разделител запетая, без надпис на единица.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo("bg-BG");
            switch (units) {
                case DetailUnits.Centimeters:
                    return (Math.Round(millimeters / 10.0, 1)).ToString("0.#", culture);
                case DetailUnits.Meters:
                    return (millimeters / 1000.0).ToString("0.00", culture);
                default:
                    return (Math.Round(millimeters, 1)).ToString("0.#", culture);
            }
        }

        /// <summary>
        /// Draws the dimension line extended 1.2 mm past both ends, the extension lines, an oblique
        /// tick at each line point and one text per segment, so more than two anchors make a
        /// chained dimension. Nothing is drawn when the first and last line points coincide.
        /// </summary>
        private static void DrawDimension(ISketchCanvas canvas, DetailDocumentModel document, DetailShape shape, DetailTransform transform) {
            IList<SketchPoint> points = transform.Apply(shape.Points);
            List<SketchPoint> line = DimensionLine(points, shape.Aligned);
            int n = line.Count;
            // Dimension strokes are never heavier than 0.25, whatever the shape weight.
            double weight = Math.Min(shape.Weight, 0.25);
            // Segment lengths are measured on paper, and dividing by the transform factor turns
            // them back into model millimetres. A factor of zero or less leaves the paper length.
            double meters = transform.Factor;
            SketchPath path = new SketchPath();
            SketchPoint p0 = line[0];
            SketchPoint p1 = line[n - 1];
            double length = p0.DistanceTo(p1);
            if (length < 0.000001)
                return;
            double ux = (p1.X - p0.X) / length;
            double uy = (p1.Y - p0.Y) / length;
            path.Begin(p0.Offset(-ux * 1.2, -uy * 1.2)).LineTo(p1.Offset(ux * 1.2, uy * 1.2));
            for (int i = 0; i < n; i++) {
                SketchPoint a = points[i];
                SketchPoint b = line[i];
                double dist = a.DistanceTo(b);
                // Extension lines start 1 mm off the anchor and run 1.5 mm past the dimension
                // line. They are left out when the anchor lies within 1 mm of the line.
                if (dist > 1.0) {
                    double sx = (b.X - a.X) / dist, sy = (b.Y - a.Y) / dist;
                    path.Begin(a.Offset(sx * 1.0, sy * 1.0)).LineTo(b.Offset(sx * 1.5, sy * 1.5));
                }
                // The tick is a 45° stroke through the line point, along u plus its perpendicular,
                // about 2.83 mm long.
                path.Begin(b.Offset((-ux + uy) * 1.0, (-uy - ux) * 1.0)).LineTo(b.Offset((ux - uy) * 1.0, (uy + ux) * 1.0));
            }
            canvas.DrawPath(path, shape.Stroke, weight, SketchDash.Solid);
            // Текстът се обръща, за да не е наопаки.
            double bearing = -Math.Atan2(uy, ux) * 180 / Math.PI;
            double fx = ux, fy = uy;
            // Bearings outside (−90, 90] are turned by 180° and the direction is reversed, so text
            // always runs left to right. A line pointing left has bearing −180, which becomes 0
            // with f = (1, 0).
            if (bearing > 90.001 || bearing <= -89.999) {
                bearing += bearing > 0 ? -180 : 180;
                fx = -ux;
                fy = -uy;
            }
            double size = shape.Size * EmFactor;
            double nx = fy, ny = -fx; // перпендикулярно
            for (int i = 1; i < n; i++) {
                SketchPoint a = line[i - 1];
                SketchPoint b = line[i];
                double dist = a.DistanceTo(b);
                if (dist < 0.000001)
                    continue;
                // Custom text replaces the measured value only on a simple two-point dimension;
                // chained segments always show the prefix plus the formatted length.
                string text = n == 2 && !String.IsNullOrEmpty(shape.Text)
                    ? shape.Text
                    : shape.Prefix + FormatLength(meters > 0 ? dist / meters : dist, document.Units);
                double width = canvas.MeasureText(text, size, shape.Bold);
                SketchPoint mid = DetailGeometry.Middle(a, b);
                // Text is centred on the segment midpoint along f and lifted 0.8 mm along the
                // perpendicular (fy, −fx), which points up for a left-to-right line.
                canvas.DrawText(text, mid.Offset(-fx * width / 2 + nx * 0.8, -fy * width / 2 + ny * 0.8), size, bearing, shape.Bold, shape.Stroke);
            }
        }

        /// <summary>
        /// Draws a point-down triangle whose apex is the level point, with its base 0.95 × size
        /// above and a half-width of 0.55 × size. A shelf runs from the right base corner for the
        /// text width plus 1.5 mm, using at least 2 × size as the width, so a mark without text
        /// still gets a shelf. The text sits 0.9 mm above the shelf, starting 1 mm past the base
        /// corner.
        /// </summary>
        private static void DrawLevel(ISketchCanvas canvas, DetailShape shape, SketchPoint tip) {
            double size = shape.Size * EmFactor;
            double half = shape.Size * 0.55;
            double drop = shape.Size * 0.95;
            string text = shape.Text ?? String.Empty;
            double width = Math.Max(canvas.MeasureText(text, size, shape.Bold), shape.Size * 2);
            SketchPath path = new SketchPath();
            SketchFigure triangle = path.Begin(tip);
            triangle.LineTo(tip.Offset(-half, -drop));
            triangle.LineTo(tip.Offset(half, -drop));
            triangle.IsClosed = true;
            canvas.DrawPath(path, shape.Stroke, shape.Weight, SketchDash.Solid, String.IsNullOrEmpty(shape.Fill) ? null : shape.Fill);
            SketchPath line = new SketchPath();
            line.Begin(tip.Offset(half, -drop)).LineTo(tip.Offset(half + width + 1.5, -drop));
            canvas.DrawPath(line, shape.Stroke, shape.Weight, SketchDash.Solid);
            if (text.Length > 0)
                canvas.DrawText(text, tip.Offset(half + 1, -drop - 0.9), size, 0, shape.Bold, shape.Stroke);
        }

        /// <summary>
        /// The leader runs from the arrow tip to end. With text it continues horizontally as a
        /// shelf as long as the widest line plus 1.5 mm, on the side where end lies relative to the
        /// tip. The text starts 0.75 mm after the shelf's left end, which is end for a rightward
        /// shelf and the knee for a leftward one.
        /// </summary>
        private static void DrawLeader(ISketchCanvas canvas, DetailShape shape, SketchPoint tip, SketchPoint end) {
            double em = shape.Size * EmFactor;
            String[] lines = (shape.Text ?? String.Empty).Split('\n');
            double width = 0;
            foreach (string line in lines)
                width = Math.Max(width, canvas.MeasureText(line, em, shape.Bold));
            bool hasText = !String.IsNullOrEmpty(shape.Text);
            bool right = end.X >= tip.X;
            SketchPoint knee = end.Offset(right ? width + 1.5 : -(width + 1.5), 0);
            SketchPath path = new SketchPath();
            SketchFigure figure = path.Begin(tip);
            figure.LineTo(end);
            if (hasText)
                figure.LineTo(knee);
            canvas.DrawPath(path, shape.Stroke, shape.Weight, shape.Dash);
            DrawArrow(canvas, end, tip, shape.Stroke, shape.Weight);
            if (!hasText)
                return;
            SketchPoint anchor = (right ? end : knee).Offset(0.75, 0);
            for (int i = 0; i < lines.Length; i++)
                canvas.DrawText(lines[i], anchor.Offset(0, i == 0 ? -0.9 : em * 0.85 + (i - 1) * em * 1.2), em, 0, shape.Bold, shape.Stroke);
        }

        /// <summary>
        /// Size 3 gives a 3.9 mm radius.
        /// </summary>
        public static double BalloonRadius(DetailShape shape) {
            return shape.Size * 1.3;
        }

        /// <summary>
        /// Explicit text wins. Otherwise the balloon shows the linked material's number, or "?"
        /// when there is no material or its number is zero or less.
        /// </summary>
        public static string PositionText(DetailDocumentModel document, DetailShape shape) {
            if (!String.IsNullOrEmpty(shape.Text))
                return shape.Text;
            DetailMaterial material = document.FindMaterial(shape.Material);
            return material == null || material.Number <= 0 ? "?" : material.Number.ToString();
        }

        /// <summary>
        /// The white fill hides whatever lies under the circle. The bold text is centred
        /// horizontally, with its baseline half the nominal size below the centre.
        /// </summary>
        private static void DrawBalloon(ISketchCanvas canvas, SketchPoint center, double radius, string text, double size, string stroke, double weight) {
            SketchPath path = new SketchPath();
            SketchGeometry.AddEllipse(path, center, radius, radius);
            canvas.DrawPath(path, stroke, weight, SketchDash.Solid, "#FFFFFF");
            double em = size * EmFactor;
            double width = canvas.MeasureText(text, em, true);
            canvas.DrawText(text, center.Offset(-width / 2, size * 0.5), em, 0, true, stroke);
        }

        /// <summary>
        /// The leader ends on the circle's edge, one radius short of the centre along
        /// target→centre, and a 0.45 mm dot marks the target. Leader weight is capped at 0.25 and
        /// the circle weight is at least 0.3.
        /// </summary>
        private static void DrawPosition(ISketchCanvas canvas, DetailDocumentModel document, DetailShape shape, SketchPoint target, SketchPoint center) {
            double radius = BalloonRadius(shape);
            // Изнесена линия до окръжността, иначе — балончетът лежи върху детайла.
            double distance = target.DistanceTo(center);
            if (distance > radius) {
                double ux = (center.X - target.X) / distance;
                double uy = (center.Y - target.Y) / distance;
                SketchPath line = new SketchPath();
                line.Begin(target).LineTo(center.Offset(-ux * radius, -uy * radius));
                canvas.DrawPath(line, shape.Stroke, Math.Min(shape.Weight, 0.25), SketchDash.Solid);
                SketchPath dot = new SketchPath();
                SketchGeometry.AddEllipse(dot, target, 0.45, 0.45);
                canvas.DrawPath(dot, null, 0, SketchDash.Solid, shape.Stroke);
            }
            DrawBalloon(canvas, center, radius, PositionText(document, shape), shape.Size, shape.Stroke, Math.Max(shape.Weight, 0.3));
        }

        // Наклонът е стрелка между две точки с текст по линията;
        // текстът се обръща, за да не е наопаки.
        private static void DrawSlope(ISketchCanvas canvas, DetailShape shape, SketchPoint from, SketchPoint to) {
            // A zero-length slope draws nothing; the arrowhead sits at to.
            double length = from.DistanceTo(to);
            if (length < 0.000001)
                return;
            SketchPath line = new SketchPath();
            line.Begin(from).LineTo(to);
            canvas.DrawPath(line, shape.Stroke, shape.Weight, SketchDash.Solid);
            DrawArrow(canvas, from, to, shape.Stroke, shape.Weight);
            if (String.IsNullOrEmpty(shape.Text))
                return;
            double ux = (to.X - from.X) / length;
            double uy = (to.Y - from.Y) / length;
            // Uses the same flip rule as dimension text. The text is centred on the midpoint and
            // offset sideways by EmFactor, 1.4 mm, along (uy, −ux).
            double angle = -Math.Atan2(uy, ux) * 180 / Math.PI;
            if (angle > 90.001 || angle <= -89.999) {
                angle += angle > 0 ? -180 : 180;
                ux = -ux;
                uy = -uy;
            }
            double em = shape.Size * EmFactor;
            double width = canvas.MeasureText(shape.Text, em, shape.Bold);
            SketchPoint mid = DetailGeometry.Middle(from, to);
            canvas.DrawText(shape.Text, mid.Offset(-ux * width / 2 + uy * EmFactor, -uy * width / 2 - ux * EmFactor), em, angle, shape.Bold, shape.Stroke);
        }

        // Линията на прекъсване продължава 2 mm отвъд двете опори,
        // а при дължина над 6 mm има чупка по средата.
        private static void DrawBreakLine(ISketchCanvas canvas, DetailShape shape, SketchPoint from, SketchPoint to) {
            // From (0,0) to (10,0) the path runs (−2,0), (3.5,0), (4.5,−2), (5.5,2), (6.5,0),
            // (12,0); at 6 mm or less it is one straight segment from 2 mm before from to 2 mm
            // past to.
            double length = from.DistanceTo(to);
            if (length < 0.000001)
                return;
            double ux = (to.X - from.X) / length;
            double uy = (to.Y - from.Y) / length;
            SketchPoint mid = DetailGeometry.Middle(from, to);
            SketchPath path = new SketchPath();
            SketchFigure figure = path.Begin(from.Offset(-ux * 2, -uy * 2));
            if (length > 6) {
                figure.LineTo(mid.Offset(-ux * 1.5, -uy * 1.5));
                figure.LineTo(mid.Offset(-ux * 0.5 + uy * 2, -uy * 0.5 - ux * 2));
                figure.LineTo(mid.Offset(ux * 0.5 - uy * 2, uy * 0.5 + ux * 2));
                figure.LineTo(mid.Offset(ux * 1.5, uy * 1.5));
            }
            figure.LineTo(to.Offset(ux * 2, uy * 2));
            canvas.DrawPath(path, shape.Stroke, shape.Weight, SketchDash.Solid);
        }

        /// <summary>
        /// With UsedOnly set, collects the material ids that shapes in the views' own shape lists
        /// refer to; shapes inside blocks are not scanned. Materials numbered zero or less never
        /// appear, and the result is sorted by number.
        /// </summary>
        public static List<DetailMaterial> LegendItems(DetailDocumentModel document) {
            List<DetailMaterial> items = new List<DetailMaterial>();
            HashSet<string> used = null;
            if (document.Legend.UsedOnly) {
                used = new HashSet<string>();
                foreach (DetailView view in document.Views)
                    foreach (DetailShape shape in view.Shapes)
                        if (!String.IsNullOrEmpty(shape.Material))
                            used.Add(shape.Material);
            }
            foreach (DetailMaterial material in document.Materials) {
                if (material.Number <= 0 || (used != null && !used.Contains(material.Id)))
                    continue;
                items.Add(material);
            }
            items.Sort((a, b) => a.Number.CompareTo(b.Number));
            return items;
        }

        /// <summary>
        /// Returns the area the legend covers, from its origin across its width down to the end of
        /// the last row, or empty bounds when it is hidden or has no items. Each row has a numbered
        /// balloon centred at x + 2.8, an optional swatch from x + 7.5 to x + 13.5 and wrapped text
        /// from x + 16. The text wraps at the legend width less 17.
        /// </summary>
        public static SketchBounds DrawLegend(ISketchCanvas canvas, DetailDocumentModel document) {
            DetailLegend legend = document.Legend;
            List<DetailMaterial> items = LegendItems(document);
            SketchBounds frame = SketchBounds.Empty;
            double em = LegendTextSize * EmFactor;
            double pitch = em * 1.2;
            if (!legend.Visible || items.Count == 0)
                return frame;
            double x = legend.X;
            double y = legend.Y;
            frame.Include(new SketchPoint(x, y));
            // A title takes 10 mm of height, with its baseline 4 mm below the origin.
            if (!String.IsNullOrEmpty(legend.Title)) {
                canvas.DrawText(legend.Title, new SketchPoint(x, y + 4.0), 3.4 * EmFactor, 0, true, Ink);
                y += 10;
            }
            foreach (DetailMaterial material in items) {
                List<String> lineText = Wrap(canvas.MeasureText, material.LegendText, em, false, legend.Width - 17);
                // Each row is at least 6.2 mm high, so one line (3.864) gets 6.2 and two lines get
                // 7.728; rows are 0.6 mm apart.
                double height = Math.Max(lineText.Count * pitch, 6.2);
                double center = y + height / 2;
                DrawBalloon(canvas, new SketchPoint(x + 2.8, center), 2.6, material.Number.ToString(), 2.1, Ink, 0.3);
                if (material.HasSwatch) {
                    SketchBounds box = new SketchBounds { Left = x + 7.5, Top = center - 1.7, Right = x + 13.5, Bottom = center + 1.7 };
                    DrawSwatch(canvas, material, box);
                }
                // Centres the text on the row: the first baseline is half the text block height
                // above the row centre, plus 0.82 em.
                double lineY = center - lineText.Count * pitch / 2 + em * 0.82;
                foreach (string text in lineText) {
                    canvas.DrawText(text, new SketchPoint(x + 16, lineY), em, 0, false, Ink);
                    lineY += pitch;
                }
                y += height + 0.6;
            }
            frame.Include(new SketchPoint(x + legend.Width, y));
            return frame;
        }

        // Същото поле като във фигурата, умалено: фон, образец и контур.
        public static void DrawSwatch(ISketchCanvas canvas, DetailMaterial material, SketchBounds box) {
            SketchPath path = Rectangle(box);
            if (!String.IsNullOrEmpty(material.Fill))
                canvas.DrawPath(path, null, 0, SketchDash.Solid, material.Fill);
            DetailPatterns.Draw(canvas, path, material.Pattern,
                String.IsNullOrEmpty(material.PatternColor) ? material.Stroke : material.PatternColor,
                material.PatternScale);
            // The border is always a thin Ink line rather than the material stroke, so every
            // swatch gets the same outline.
            canvas.DrawPath(path, Ink, 0.15, SketchDash.Solid);
        }
    }
}
