/*
 * Cuts a diagram canvas into a grid of page-sized tiles and builds one white page canvas per tile,
 * with title, optional subtitle, print date and page counter. The constructor fixes the scale,
 * lays out the diagram, and derives the tile size and the grid from PageSize. BuildPage maps a
 * page index to one grid cell and paints that part of the diagram through a VisualBrush, so every
 * page draws from the same source canvas. Pages are numbered row by row, left to right.
 */
using System;
using System.Collections.Generic;
using Controls = System.Windows.Controls;
using System.Windows.Media;
using Shapes = System.Windows.Shapes;
using System.Windows;
namespace PESchedulingView
{
    /// <summary>
    /// Постраничный рендеринг векторной схемы (Canvas) для печати и PDF.
    /// Каждая страница — это Canvas нужного формата, на котором часть исходной схемы
    /// отрисована через VisualBrush с Absolute Viewbox/Viewport (векторно, без растеризации).
    /// </summary>
    public class DiagramPrintRenderer : ISchedulePageRenderer
    {
        private const double MarginSize = 40;     // отступ полей страницы, px
        private const double TitleZone = 46;      // зона заголовка сверху
        private const double FooterZone = 22;     // зона подвала снизу

        private readonly Controls.Canvas _diagram;
        private readonly string _title;
        private readonly string _subtitle;
        private readonly PrintPaperFormat _paper;
        private readonly PrintOrientation _orientation;
        /// <summary>
        /// Stored as a fraction, not a percent: the constructor divides by 100 and clamps the
        /// result, so 5 becomes 0.1 and 250 becomes 2.0.
        /// </summary>
        private readonly double _scale;           // 0.1 .. 2.0
        private readonly double _diagramWidth;
        private readonly double _diagramHeight;

        /// <summary>
        /// Size of one page tile in diagram units, which is the drawing area divided by the scale,
        /// so a smaller scale makes each page cover more of the diagram.
        /// </summary>
        private readonly double _tileWidth;
        private readonly double _tileHeight;
        private readonly int _columns;
        private readonly int _rows;

        public DiagramPrintRenderer(Controls.Canvas diagram, string title, string subtitle,
                                    PrintPaperFormat paper, PrintOrientation orientation,
                                    double scalePercent)
        {
            _diagram = diagram;
            _title = title;
            _subtitle = subtitle;
            _paper = paper;
            _orientation = orientation;
            _scale = scalePercent / 100.0;
            if (_scale < 0.1) { _scale = 0.1; }
            if (_scale > 2.0) { _scale = 2.0; }

            // An unset (NaN) or zero size counts as 1, so a canvas without an explicit Width or
            // Height still gives a non-empty area and one page.
            _diagramWidth = Math.Max(Double.IsNaN(diagram.Width) ? 0 : diagram.Width, 1);
            _diagramHeight = Math.Max(Double.IsNaN(diagram.Height) ? 0 : diagram.Height, 1);

            // Обновляем компоновку схемы по её размерам.
            diagram.Measure(new Size(_diagramWidth, _diagramHeight));
            diagram.Arrange(new Rect(0, 0, _diagramWidth, _diagramHeight));
            // The VisualBrush in BuildPage samples the diagram's layout, so the diagram is
            // measured and arranged at its declared size before any page is built.
            diagram.UpdateLayout();

            // Какой объём диаграммы помещается на одну страницу при заданном масштабе.
            Size page = this.PageSize;
            // The drawing area is what remains after margins on every side and the title and
            // footer zones. For a page 1000 by 700 this gives 920 by 552.
            double areaWidth = page.Width - 2 * MarginSize;
            double areaHeight = page.Height - 2 * MarginSize - TitleZone - FooterZone;
            _tileWidth = areaWidth / _scale;
            _tileHeight = areaHeight / _scale;

            // Ceiling counts a partial tile as a whole page. With a 920-wide area at scale 0.5 a
            // tile is 1840 units, so a 4000-wide diagram needs ceil(2.17) = 3 columns, and the
            // last one is only 320 units wide.
            _columns = Math.Max((int)Math.Ceiling(_diagramWidth / _tileWidth), 1);
            _rows = Math.Max((int)Math.Ceiling(_diagramHeight / _tileHeight), 1);
        }

        public Size PageSize {
            get { return PrintPageMetrics.PageSizeOf(_paper, _orientation); }
        }

        public int PageCount {
            get { return Math.Max(_columns * _rows, 1); }
        }

        public double ExportDpi {
            get { return PrintPageMetrics.ExportDpiOf(_paper); }
        }

        /// <summary>
        /// Builds pages in order, and every call creates new canvases that all brush the same
        /// diagram.
        /// </summary>
        public List<Controls.Canvas> BuildAllPages()
        {
            System.Collections.Generic.List<Controls.Canvas> result = new System.Collections.Generic.List<Controls.Canvas>();
            for (int page = 0; page < this.PageCount; page++) {
                result.Add(BuildPage(page));
            }
            return result;
        }

        public Controls.Canvas BuildPage(int pageIndex)
        {
            Size pageSize = this.PageSize;
            Controls.Canvas canvas = new Controls.Canvas {
                Width = pageSize.Width,
                Height = pageSize.Height,
                Background = Brushes.White,
                ClipToBounds = true
            };

            // Заголовок страницы.
            canvas.Children.Add(SchedulingView.CreateText(_title, MarginSize, 36,
                                SchedulingView.TextBrush, 16, System.Windows.FontWeights.SemiBold));
            if (!String.IsNullOrEmpty(_subtitle)) {
                canvas.Children.Add(SchedulingView.CreateText(_subtitle, MarginSize, 62,
                                    SchedulingView.MutedTextBrush, 10, System.Windows.FontWeights.Normal));
            }

            // Подвал страницы: дата / нумерация.
            double footerTop = pageSize.Height - MarginSize - 14;
            canvas.Children.Add(SchedulingView.CreateText(
                String.Format("Отпечатано на {0:yyyy-MM-dd}", DateTime.Today),
                MarginSize, footerTop, SchedulingView.MutedTextBrush, 9,
                System.Windows.FontWeights.Normal));
            Controls.TextBlock counter = new Controls.TextBlock {
                Text = String.Format("стр. {0} от {1}", pageIndex + 1, this.PageCount),
                Foreground = SchedulingView.MutedTextBrush,
                FontSize = 9
            };
            // The counter is measured with unbounded size to get its natural width, so it can be
            // right-aligned against the right margin.
            counter.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Controls.Canvas.SetLeft(counter, pageSize.Width - MarginSize - counter.DesiredSize.Width);
            Controls.Canvas.SetTop(counter, footerTop);
            canvas.Children.Add(counter);

            // Рендеринг фрагмента диаграммы для этой страницы.
            int column = _columns > 0 ? pageIndex % _columns : 0;
            int row = _columns > 0 ? pageIndex / _columns : 0;

            // Pages map to cells row by row: with 3 columns, page index 4 is column 1, row 1, so
            // its viewbox starts one tile width across and one tile height down.
            double viewboxX = column * _tileWidth;
            double viewboxY = row * _tileHeight;
            // Tiles in the last column or row are cut to what remains of the diagram, so no area
            // past its edge is brushed.
            double viewboxWidth = Math.Min(_tileWidth, _diagramWidth - viewboxX);
            double viewboxHeight = Math.Min(_tileHeight, _diagramHeight - viewboxY);
            // An index outside the grid leaves no diagram area, and the page is returned with only
            // its header and footer.
            if (viewboxWidth <= 0 || viewboxHeight <= 0) {
                return canvas;
            }

            // Viewbox picks the tile in diagram units, and Viewport sizes it at tile size times
            // scale. Fill therefore stretches both axes by the same factor, so the diagram keeps
            // its proportions and is drawn as vectors.
            VisualBrush brush = new VisualBrush(_diagram) {
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(viewboxX, viewboxY, viewboxWidth, viewboxHeight),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, viewboxWidth * _scale, viewboxHeight * _scale),
                Stretch = Stretch.Fill,
                TileMode = TileMode.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top
            };

            Shapes.Rectangle diagramShape = new Shapes.Rectangle {
                Width = viewboxWidth * _scale,
                Height = viewboxHeight * _scale,
                Fill = brush
            };
            Controls.Canvas.SetLeft(diagramShape, MarginSize);
            // The tile top is the literal 86, so changing MarginSize or TitleZone alters the tile
            // size computed in the constructor but not this offset.
            Controls.Canvas.SetTop(diagramShape, 86);
            canvas.Children.Add(diagramShape);

            // The outline has the same size as the tile and is added after it, so it is drawn on
            // top of the tile edges.
            Shapes.Rectangle frame = new Shapes.Rectangle {
                Width = viewboxWidth * _scale,
                Height = viewboxHeight * _scale,
                Stroke = SchedulingView.AxisBrush,
                StrokeThickness = 1.0
            };
            Controls.Canvas.SetLeft(frame, MarginSize);
            Controls.Canvas.SetTop(frame, 86);
            canvas.Children.Add(frame);

            return canvas;
        }
    }
}
