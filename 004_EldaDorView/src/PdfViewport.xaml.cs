/*
 * Shows one PDF page (PdfPageSource) at ScaleFactor inside a ScrollViewer, centred while it is
 * smaller than the viewport. The page image is the presenter: one presenter unit is one page unit
 * times ScaleFactor, counted from the top-left of the shown region. PdfMarkupOverlay lies on top
 * and takes all input; it zooms, scrolls and maps points through the members here. The bitmap is
 * rendered on the thread pool for the current scale; a newer request makes older ones obsolete,
 * and until it arrives the previous bitmap is stretched to the new size.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using EldaDor;
using EldaDor.Pdf;

namespace EldaDorView
{
    /// <summary>Page viewer under the markup overlay.</summary>
    public partial class PdfViewport : UserControl
    {
        public static readonly DependencyProperty PageSourceProperty = DependencyProperty.Register(
            "PageSource", typeof(PdfPageSource), typeof(PdfViewport),
            new PropertyMetadata(null, (d, e) => ((PdfViewport)d).OnPageSourceChanged()));

        private const double FitMargin = 2;

        private double _scaleFactor = 1;
        /// <summary>Scale of the bitmap now shown, or 0 when none matches the page.</summary>
        private double _renderedScale;
        private int _renderVersion;
        private bool _renderQueued;

        public PdfViewport()
        {
            InitializeComponent();
        }

        /// <summary>Raised after a new page source (or none) is set.</summary>
        public event EventHandler PageLoaded;

        public event EventHandler ScaleFactorChanged;

        public PdfPageSource PageSource
        {
            get { return (PdfPageSource)GetValue(PageSourceProperty); }
            set { SetValue(PageSourceProperty, value); }
        }

        public bool HasPage
        {
            get { return PageSource != null; }
        }

        /// <summary>Screen units per page unit.</summary>
        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                double scale = double.IsNaN(value) || value <= 0 ? 1 : value;
                if (Math.Abs(scale - _scaleFactor) < 1e-9) return;
                _scaleFactor = scale;
                UpdatePresenterLayout();
                ScaleFactorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The element whose coordinates GetLocationFromViewPoint and GetViewPointFromLocation use.</summary>
        public FrameworkElement PresenterElement
        {
            get { return PageImage; }
        }

        public double HorizontalScrollOffset
        {
            get { return Scroller.HorizontalOffset; }
        }

        public double VerticalScrollOffset
        {
            get { return Scroller.VerticalOffset; }
        }

        /// <summary>The part of the viewer not covered by scroll bars.</summary>
        public Size VisibleViewportSize
        {
            get
            {
                return Scroller.ViewportWidth > 0 && Scroller.ViewportHeight > 0
                    ? new Size(Scroller.ViewportWidth, Scroller.ViewportHeight)
                    : new Size(ActualWidth, ActualHeight);
            }
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            Scroller.ScrollToHorizontalOffset(offset);
        }

        public void ScrollToVerticalOffset(double offset)
        {
            Scroller.ScrollToVerticalOffset(offset);
        }

        /// <summary>Sizes the page image for the current scale and asks for a bitmap at that scale.</summary>
        public void UpdatePresenterLayout()
        {
            PdfPageSource source = PageSource;
            if (source == null)
            {
                PageImage.Width = 0;
                PageImage.Height = 0;
                return;
            }
            PageImage.Width = Math.Max(1, source.Region.Width * _scaleFactor);
            PageImage.Height = Math.Max(1, source.Region.Height * _scaleFactor);
            RequestRender();
        }

        /// <summary>
        /// Sets the scale that shows the whole region in the viewer. Two pixels are left free, so
        /// rounding never brings up the scroll bars.
        /// </summary>
        public void FitToPage()
        {
            PdfPageSource source = PageSource;
            if (source == null || source.Region.IsEmpty || ActualWidth <= FitMargin || ActualHeight <= FitMargin) return;
            ScaleFactor = Math.Min((ActualWidth - FitMargin) / source.Region.Width, (ActualHeight - FitMargin) / source.Region.Height);
        }

        /// <summary>Page point under a presenter point; false without a page or outside the shown region.</summary>
        public bool GetLocationFromViewPoint(Point viewPoint, out PdfPointModel location)
        {
            location = new PdfPointModel();
            PdfPageSource source = PageSource;
            if (source == null) return false;
            PdfRectangleModel region = source.Region;
            double x = region.X + viewPoint.X / _scaleFactor;
            double y = region.Y + viewPoint.Y / _scaleFactor;
            if (x < region.X || y < region.Y || x > region.Right || y > region.Bottom) return false;
            location = new PdfPointModel(x, y);
            return true;
        }

        /// <summary>Presenter point of a page point; false without a page.</summary>
        public bool GetViewPointFromLocation(PdfPointModel location, out Point viewPoint)
        {
            viewPoint = default(Point);
            PdfPageSource source = PageSource;
            if (source == null || location == null) return false;
            viewPoint = new Point((location.X - source.Region.X) * _scaleFactor, (location.Y - source.Region.Y) * _scaleFactor);
            return true;
        }

        private void OnPageSourceChanged()
        {
            _renderVersion++;
            _renderedScale = 0;
            PageImage.Source = null;
            UpdatePresenterLayout();
            PageLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Queues one render after layout; repeated requests before it runs fold into it.</summary>
        private void RequestRender()
        {
            if (_renderQueued) return;
            _renderQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)RenderCurrentPage);
        }

        private async void RenderCurrentPage()
        {
            _renderQueued = false;
            PdfPageSource source = PageSource;
            if (source == null || source.Region.IsEmpty) return;
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            double scale = _scaleFactor * pixelsPerDip;
            if (Math.Abs(scale - _renderedScale) < 1e-6) return;
            int version = ++_renderVersion;
            PdfBitmapData bitmap;
            try
            {
                bitmap = await Task.Run(() => source.Render(scale, () => version != _renderVersion));
            }
            catch (Exception ex)
            {
                PECore.ErrorTrace.Info("Количества: страницата не може да бъде изобразена - " + ex.Message);
                return;
            }
            if (bitmap == null || version != _renderVersion || !ReferenceEquals(source, PageSource)) return;
            PageImage.Source = QuantitiesViewModel.ToBitmapSource(bitmap);
            _renderedScale = scale;
        }
    }
}
