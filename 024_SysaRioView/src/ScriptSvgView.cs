/*
 * Turns a parsed SVG drawing into frozen WPF drawings and shows it in the viewer, shrunk to fit,
 * with a context menu that saves either the source markup or a bitmap. Create builds the visible
 * element from ToDrawing, and ToPng also renders ToDrawing, so the screen view and the saved PNG
 * always come from the same geometry. ToDrawing walks the node tree through Draw, which passes a
 * per-node table of inherited presentation values down to Shape, Text, Pen and Paint.
 * IScriptPreviewProvider declares how report previews are picked, listed, browsed for and loaded.
 */
using Microsoft.Win32;
using SysaRio;
using PETheme.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace SysaRioView
{
    // Рисунките на докладите се показват без допълнителни средства. SVG се
    // представя като геометрия на WPF; PNG копието се получава от същата
    // геометрия, не от отделен пикселен аналог.
    public static class ScriptSvg
    {
        /// <summary>
        /// Culture handed to FormattedText when text elements are laid out.
        /// </summary>
        private static readonly CultureInfo Bulgarian = CultureInfo.GetCultureInfo("bg-BG");
        /// <summary>
        /// Presentation attributes that cascade from a parent to its children; any other attribute
        /// applies only to the node that carries it.
        /// </summary>
        private static readonly string[] Inherited = { "fill", "stroke", "stroke-width", "fill-opacity", "stroke-opacity",
            "stroke-dasharray", "stroke-linecap", "stroke-linejoin", "font-size", "font-family", "font-weight", "font-style",
            "text-anchor" };

        public static FrameworkElement Create(SvgImage image)
        {
            // The image is pinned to the drawing's own width and height, so that the Viewbox sees
            // a fixed natural size.
            Image content = new Image { Source = ToDrawing(image), Stretch = Stretch.Fill, Width = image.Width, Height = image.Height };
            // DownOnly lets the drawing shrink to fit a narrow view but never enlarge past its
            // natural size.
            Viewbox box = new Viewbox
            {
                Child = content,
                StretchDirection = StretchDirection.DownOnly,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 4, 0, 16)
            };

            ContextMenu menu = new ContextMenu();
            MenuItem svg = new MenuItem { Header = "Запази като SVG…" };
            MenuItem png = new MenuItem { Header = "Запази като PNG…" };
            // The owner window is looked up at click time, so the dialog is parented to whichever
            // window holds the box at that moment.
            svg.Click += delegate { Save(image, false, Window.GetWindow(box)); };
            png.Click += delegate { Save(image, true, Window.GetWindow(box)); };
            menu.Items.Add(svg);
            menu.Items.Add(png);
            box.ContextMenu = menu;
            box.ToolTip = "Десен бутон - запази като SVG или PNG";
            AutomationProperties.SetName(box, "Рисунка SVG");
            return box;
        }

        public static DrawingImage ToDrawing(SvgImage image)
        {
            // The viewBox rectangle is both the clip and the extent of the drawing.
            Rect viewport = new Rect(image.ViewX, image.ViewY, image.ViewWidth, image.ViewHeight);
            DrawingGroup root = new DrawingGroup { ClipGeometry = new RectangleGeometry(viewport) };
            // The transparent rectangle makes the drawing's bounds equal the whole viewport even
            // when the content covers less of it; without it the image would stretch only the
            // content bounds to its size and shift the shapes.
            root.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(viewport)));
            root.Children.Add(Draw(image.Root, new Dictionary<string, string>(StringComparer.Ordinal)));
            DrawingImage result = new DrawingImage(root);
            // Frozen, the image can be shared by the view and by ToPng without being copied.
            result.Freeze();
            return result;
        }

        private static Drawing Draw(SvgNode node, Dictionary<string, string> inherited)
        {
            // Each node works on its own copy, so a child's overrides never leak into its siblings
            // or its parent; a value of inherit leaves the parent's value in place.
            Dictionary<string, string> table = new Dictionary<string, string>(inherited, StringComparer.Ordinal);
            foreach (string name in Inherited)
            {
                string value = node.Get(name);
                if (value != null && value != "inherit")
                    table[name] = value;
            }

            DrawingGroup result = new DrawingGroup();
            // SvgValues.Transform yields six matrix values; when they form the identity, no
            // transform is attached.
            double[] m = SvgValues.Transform(node.Get("transform"));
            if (m[0] != 1 || m[1] != 0 || m[2] != 0 || m[3] != 1 || m[4] != 0 || m[5] != 0)
                result.Transform = new MatrixTransform(new Matrix(m[0], m[1], m[2], m[3], m[4], m[5]));

            double opacity = SvgValues.Number(node.Get("opacity"), 1);
            // Opacity of 1 or more leaves the default, and a negative value is clamped to 0.
            if (opacity < 1) result.Opacity = Math.Max(0, opacity);

            if (node.Name == "svg" || node.Name == "g")
            {
                foreach (SvgNode child in node.Children) result.Children.Add(Draw(child, table));
                return result;
            }
            if (node.Name == "text")
            {
                Drawing text = Text(node, table);
                if (text != null) result.Children.Add(text);
                return result;
            }

            // Elements that are not recognised produce an empty group, which still carries their
            // transform and opacity.
            Geometry shape = Shape(node);
            if (shape != null)
            {
                // Линията няма запълване; вижда се само чрез stroke.
                Brush fill = node.Name == "line" ? null : Paint(Value(table, "fill", "black"), SvgValues.Number(Value(table, "fill-opacity", "1"), 1));
                Pen stroke = Pen(table);
                if (fill != null || stroke != null) result.Children.Add(new GeometryDrawing(fill, stroke, shape));
            }
            return result;
        }

        private static string Value(Dictionary<string, string> style, string name, string fallback)
        {
            string value;
            return style.TryGetValue(name, out value) ? value : fallback;
        }

        private static Geometry Shape(SvgNode node)
        {
            switch (node.Name)
            {
                case "rect":
                    // A rectangle with zero or negative width or height draws nothing.
                    double width = node.Number("width", 0), height = node.Number("height", 0);
                    if (width <= 0 || height <= 0) return null;
                    // If only one radius is given it is used for both, and with neither both are
                    // 0; radii are then limited to half the side, so rx 10 on a width of 12
                    // becomes 6.
                    double rx = node.Number("rx", -1), ry = node.Number("ry", -1);
                    if (rx < 0) rx = Math.Max(0, ry);
                    if (ry < 0) ry = rx;
                    return new RectangleGeometry(new Rect(node.Number("x", 0), node.Number("y", 0), width, height), Math.Min(rx, width / 2), Math.Min(ry, height / 2));
                case "circle":
                    double r = node.Number("r", 0);
                    return r > 0 ? new EllipseGeometry(new Point(node.Number("cx", 0), node.Number("cy", 0)), r, r) : null;
                case "ellipse":
                    double xr = node.Number("rx", 0), yr = node.Number("ry", 0);
                    return xr > 0 && yr > 0 ? new EllipseGeometry(new Point(node.Number("cx", 0), node.Number("cy", 0)), xr, yr) : null;
                case "line":
                    return new LineGeometry(new Point(node.Number("x1", 0), node.Number("y1", 0)), new Point(node.Number("x2", 0), node.Number("y2", 0)));
                case "polygon":
                case "polyline":
                    IList<double> values = SvgValues.Numbers(node.Get("points"));
                    // At least two points are needed; an odd trailing number is ignored, so "0,0
                    // 10,0 10" gives a single segment.
                    if (values.Count < 4) return null;
                    PathFigure figure = new PathFigure { StartPoint = new Point(values[0], values[1]), IsClosed = node.Name == "polygon" };
                    for (int i = 2; i + 1 < values.Count; i += 2)
                        figure.Segments.Add(new LineSegment(new Point(values[i], values[i + 1]), true));
                    return new PathGeometry(new[] { figure });
                case "path":
                    string data = node.Get("d");
                    if (string.IsNullOrWhiteSpace(data)) return null;
                    try
                    {
                        // Префиксът за правило на запълване (F0/F1) от езика на WPF се премахва.
                        Geometry geometry = Geometry.Parse(data.Trim().TrimStart('F', 'f').TrimStart('0', '1'));
                        // fill-rule is read from this node only, not from the inherited table, and
                        // anything other than evenodd means nonzero.
                        string rule = node.Get("fill-rule");
                        PathGeometry result = PathGeometry.CreateFromGeometry(geometry);
                        result.FillRule = rule == "evenodd" ? FillRule.EvenOdd : FillRule.Nonzero;
                        return result;
                    }
                    catch (FormatException)
                    {
                        // Path data that cannot be parsed draws nothing instead of stopping the
                        // whole drawing.
                        return null;
                    }
                default:
                    return null;
            }
        }

        private static Drawing Text(SvgNode node, Dictionary<string, string> style)
        {
            // Empty text, or a font size of zero or less, produces no drawing.
            if (node.Text.Length == 0) return null;
            double size = SvgValues.Number(Value(style, "font-size", "16"), 16);
            if (size <= 0) return null;

            string fontName = Value(style, "font-family", null);
            // Only the first family in a comma list is used, with its quotes stripped; when no
            // family is given, the application's PE.Font.Text resource is used, then Segoe UI.
            FontFamily family = string.IsNullOrWhiteSpace(fontName) ? Application.Current != null ? Application.Current.TryFindResource("PE.Font.Text") as FontFamily : null : new FontFamily(fontName.Split(',')[0].Trim().Trim('\'', '"'));
            if (family == null) family = new FontFamily("Segoe UI");
            string weight = Value(style, "font-weight", "normal");
            // bold, or a numeric weight of 600 or more, renders bold; for example 700 is bold and
            // 500 is normal.
            FontWeight fontWeight = weight == "bold" || SvgValues.Number(weight, 400) >= 600 ? FontWeights.Bold : FontWeights.Normal;
            FontStyle fontStyle = Value(style, "font-style", "normal") == "italic" ? FontStyles.Italic : FontStyles.Normal;
            Brush fill = Paint(Value(style, "fill", "black"), SvgValues.Number(Value(style, "fill-opacity", "1"), 1)) ?? Brushes.Black;

            // SVG анкерира базова линия, а FormattedText.BuildGeometry иска горен ляв ъгъл.
            FormattedText text = new FormattedText(node.Text, Bulgarian, FlowDirection.LeftToRight, new Typeface(family, fontStyle, fontWeight, FontStretches.Normal), size, fill);
            double x = node.Number("x", 0);
            string anchor = Value(style, "text-anchor", "start");
            // The anchor shifts the start left by the measured width: text 40 wide anchored at x
            // 100 with middle starts at 80.
            if (anchor == "middle") x -= text.WidthIncludingTrailingWhitespace / 2;
            else if (anchor == "end") x -= text.WidthIncludingTrailingWhitespace;
            Geometry geometry = text.BuildGeometry(new Point(x, node.Number("y", 0) - text.Baseline));
            return new GeometryDrawing(fill, Pen(style), geometry);
        }

        private static Pen Pen(Dictionary<string, string> style)
        {
            // Stroke defaults to none, so shapes and text get no outline unless a stroke is set.
            Brush stroke = Paint(Value(style, "stroke", "none"), SvgValues.Number(Value(style, "stroke-opacity", "1"), 1));
            if (stroke == null) return null;
            // При липсващо stroke-width приемаме 1, както е по подразбиране в SVG.
            double width = SvgValues.Number(Value(style, "stroke-width", "1"), 1);
            if (width <= 0) return null;

            Pen pen = new Pen(stroke, width);
            switch (Value(style, "stroke-linecap", "butt"))
            {
                case "round": pen.StartLineCap = pen.EndLineCap = PenLineCap.Round; break;
                case "square": pen.StartLineCap = pen.EndLineCap = PenLineCap.Square; break;
            }
            switch (Value(style, "stroke-linejoin", "miter"))
            {
                case "round": pen.LineJoin = PenLineJoin.Round; break;
                case "bevel": pen.LineJoin = PenLineJoin.Bevel; break;
            }

            // WPF measures dashes in multiples of the pen thickness while SVG uses user units, so
            // each dash is divided by the width; "4 2" at width 2 becomes 2 and 1.
            IList<double> dashes = SvgValues.Numbers(Value(style, "stroke-dasharray", null));
            // An array with no positive entry, such as all zeros, leaves the line solid.
            if (dashes.Count > 0 && Array.Exists(new List<double>(dashes).ToArray(), x => x > 0))
            {
                DoubleCollection relative = new DoubleCollection();
                foreach (double dash in dashes) relative.Add(dash / width);
                pen.DashStyle = new DashStyle(relative, 0);
            }
            return pen;
        }

        private static Brush Paint(string text, double opacity)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            text = text.Trim();
            // none and transparent mean no paint at all, so the caller skips the fill or pen.
            if (text == "none" || text == "transparent") return null;
            Color color;
            // A colour that cannot be read paints black rather than disappearing.
            if (!TryColor(text, out color)) color = Colors.Black;
            // Opacity is clamped to 0 to 1 and carried by the brush rather than the colour, and
            // the brush is frozen.
            SolidColorBrush brush = new SolidColorBrush(color) { Opacity = Math.Max(0, Math.Min(1, opacity)) };
            brush.Freeze();
            return brush;
        }

        private static bool TryColor(string text, out Color color)
        {
            color = Colors.Black;
            // currentColor resolves to black here, since no colour property is tracked.
            if (text == "currentColor") return true;
            if (text.Length == 4 && text[0] == '#')
                text = "#" + text[1] + text[1] + text[2] + text[2] + text[3] + text[3];
            if (text.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                IList<double> values = SvgValues.Numbers(text);
                if (values.Count < 3) return false;
                bool percent = text.Contains("%");
                // Percent channels are scaled by 2.55 and rounded, so 50% gives 128; every channel
                // is clamped to 0 to 255, and only the first three numbers are used.
                Func<double, byte> convert = channel => (byte)Math.Max(0, Math.Min(255, Math.Round(percent ? channel * 2.55 : channel)));
                color = Color.FromRgb(convert(values[0]), convert(values[1]), convert(values[2]));
                return true;
            }
            try
            {
                // Named colours and hex forms are left to ColorConverter; a FormatException falls
                // through to false.
                object converted = ColorConverter.ConvertFromString(text);
                if (converted is Color) { color = (Color)converted; return true; }
            }
            catch (FormatException) { }
            return false;
        }

        private static void Save(SvgImage image, bool png, Window owner)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = png ? "Запази рисунката като PNG" : "Запази рисунката като SVG",
                FileName = "Рисунка" + (png ? ".png" : ".svg"),
                DefaultExt = png ? ".png" : ".svg",
                AddExtension = true,
                OverwritePrompt = true,
                Filter = png ? "Изображение PNG (*.png)|*.png" : "Рисунка SVG (*.svg)|*.svg"
            };
            // Cancelling the dialog writes nothing.
            if ((owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) != true) return;
            try
            {
                // PNG is rendered at twice the natural size; SVG is the source markup written
                // unchanged as UTF-8 without a byte order mark.
                if (png) File.WriteAllBytes(dialog.FileName, ToPng(image, 2.0));
                else File.WriteAllText(dialog.FileName, image.Source, new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                // A write failure is logged and shown to the user, and is not passed on to the
                // caller.
                PECore.ErrorTrace.Info("ПЕ Скрипт: рисунката не се записа - " + ex.Message);
                MessageDialog.Alert("Рисунката не се записа:\n" + dialog.FileName + "\n\n" + ex.Message, "Рисунка SVG");
            }
        }
        public static byte[] ToPng(SvgImage image, double scale)
        {
            // Pixel size is the natural size times scale, rounded up and at least 1: width 150.3
            // at scale 2 gives 301.
            int width = (int)Math.Max(1, Math.Ceiling(image.Width * scale));
            int height = (int)Math.Max(1, Math.Ceiling(image.Height * scale));
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                // The white backing makes transparent areas of the drawing come out white in the
                // bitmap.
                context.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                context.DrawImage(ToDrawing(image), new Rect(0, 0, width, height));
            }
            // At 96 dpi one pixel equals one device-independent unit, so the drawing fills the
            // bitmap exactly.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

    }

    /// <summary>
    /// Supplies report previews to the viewer: a default choice, a list of recent choices, a browse
    /// step parented to a window, and loading of the tables behind a chosen preview.
    /// </summary>
    public interface IScriptPreviewProvider
    {
        PreviewChoice DefaultChoice { get; }
        IList<PreviewChoice> RecentChoices();
        PreviewChoice Browse(System.Windows.Window owner);
        IScriptTables Load(PreviewChoice choice);
    }
}
