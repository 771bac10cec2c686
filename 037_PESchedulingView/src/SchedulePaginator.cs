/*
 * Feeds renderer pages to WPF printing. Each GetPage call builds a fresh page canvas and lays it
 * out at the renderer's page size. It then scales the canvas uniformly and centres it inside the
 * paginator's page size, which may differ in size or orientation from the chosen paper.
 */
using System;
using System.Windows;
using Controls = System.Windows.Controls;
using Documents = System.Windows.Documents;
using System.Windows.Media;
namespace PESchedulingView
{
    /// <summary>
    /// Пагинатор задачи печати WPF: каждой странице соответствует готовый отрендеренный
    /// Canvas, масштабированный встроенно в размер страницы выбранного формата.
    /// </summary>
    public class SchedulePaginator : Documents.DocumentPaginator
    {
        private readonly ISchedulePageRenderer _renderer;
        private Size _pageSize;

        public SchedulePaginator(ISchedulePageRenderer renderer, Size printableArea)
        {
            _renderer = renderer;
            _pageSize = printableArea;
        }

        /// <summary>
        /// The renderer knows its page count up front, so pagination is never incremental.
        /// </summary>
        public override bool IsPageCountValid {
            get { return true; }
        }

        public override int PageCount {
            get { return _renderer.PageCount; }
        }

        public override Size PageSize {
            get { return _pageSize; }
            // A size set here applies to pages built after the change.
            set { _pageSize = value; }
        }

        public override Documents.IDocumentPaginatorSource Source {
            get { return null; }
        }

        public override Documents.DocumentPage GetPage(int pageNumber)
        {
            Controls.Canvas pageCanvas = _renderer.BuildPage(pageNumber);

            Size realSize = _renderer.PageSize;
            pageCanvas.Measure(new Size(realSize.Width, realSize.Height));
            pageCanvas.Arrange(new Rect(0, 0, realSize.Width, realSize.Height));
            pageCanvas.UpdateLayout();

            // Страница пагинатора может иметь ориентацию, отличную от настройки: встроенно
            // отцентрировать холст реального размера внутри, уважая это несовпадение.
            double scale = Math.Min(_pageSize.Width / realSize.Width,
                                    _pageSize.Height / realSize.Height);
            // Uniform fit example: a 1000 by 700 page on a 700 by 1000 sheet gets scale min(0.7,
            // 1.43) = 0.7. It becomes 700 by 490 and is offset 0 across and 255 down.
            double originX = (_pageSize.Width - realSize.Width * scale) / 2.0;
            double originY = (_pageSize.Height - realSize.Height * scale) / 2.0;

            ContainerVisual container = new ContainerVisual();
            container.Children.Add(pageCanvas);
            container.Transform = new MatrixTransform(scale, 0, 0, scale, originX, originY);

            // Bleed and content box both cover the whole sheet.
            System.Windows.Rect bleed = new System.Windows.Rect(0, 0, _pageSize.Width, _pageSize.Height);
            return new Documents.DocumentPage(container, _pageSize, bleed, bleed);
        }
    }
}
