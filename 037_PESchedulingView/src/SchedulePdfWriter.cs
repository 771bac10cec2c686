/*
 * Writes every renderer page as one full-page JPEG image in a PDF. Each page canvas is laid out
 * and rendered to a bitmap at the renderer's export resolution. The bitmap is flattened onto
 * white, JPEG-encoded and stretched over the whole PDF page, whose size is the page size converted
 * to points.
 */
using System;
using Controls = System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
namespace PESchedulingView
{
    /// <summary>
    /// Экспорт схемы в PDF через постраничный растровый рендеринг высокого разрешения
    /// (каждая страница вкладывается в PDF как JPEG-изображение, без текстового слоя).
    /// </summary>
    public static class SchedulePdfWriter
    {
        public static void Save(ISchedulePageRenderer renderer, String path)
        {
            PECore.Pdf.PdfDocument pdf = new PECore.Pdf.PdfDocument();

            Size realSize = renderer.PageSize;
            double exportDpi = renderer.ExportDpi;

            for (int page = 0; page < renderer.PageCount; page++) {
                Controls.Canvas pageCanvas = renderer.BuildPage(page);
                pageCanvas.Measure(new Size(realSize.Width, realSize.Height));
                pageCanvas.Arrange(new Rect(0, 0, realSize.Width, realSize.Height));
                pageCanvas.UpdateLayout();

                // Pixel size scales device-independent units by dpi/96, so a page 1000 wide at 300
                // dpi gives 3125 pixels.
                int bitmapWidth = (int)Math.Round(realSize.Width * exportDpi / 96.0);
                int bitmapHeight = (int)Math.Round(realSize.Height * exportDpi / 96.0);

                RenderTargetBitmap bitmap = new RenderTargetBitmap(
                    bitmapWidth, bitmapHeight, exportDpi, exportDpi, PixelFormats.Pbgra32);

                // The bitmap starts transparent and JPEG has no alpha, so a white rectangle is
                // rendered first to set what shows through.
                DrawingVisual background = new DrawingVisual();
                using (DrawingContext context = background.RenderOpen()) {
                    context.DrawRectangle(Brushes.White, null, new Rect(0, 0, realSize.Width, realSize.Height));
                }
                bitmap.Render(background);
                bitmap.Render(pageCanvas);

                JpegBitmapEncoder encoder = new JpegBitmapEncoder { QualityLevel = 92 };
                // Converting to Bgr24 drops the alpha channel before encoding.
                encoder.Frames.Add(BitmapFrame.Create(new FormatConvertedBitmap(
                    bitmap, PixelFormats.Bgr24, null, 0)));
                Byte[] jpegBytes;
                using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
                    encoder.Save(memory);
                    jpegBytes = memory.ToArray();
                }

                // Размер страницы документа PDF — в пунктах (1/72 дюйма), исходный — в единицах по 1/96 дюйма.
                PECore.Pdf.PdfPage pdfPage = pdf.AddPage(realSize.Width * 0.75, realSize.Height * 0.75);
                // The image always fills the full page, so ExportDpi changes only the image
                // resolution, not the page size. The factor 0.75 is 72/96, so 1000 units become
                // 750 points.
                pdfPage.Image(new PECore.Pdf.PdfJpeg(jpegBytes, bitmapWidth, bitmapHeight),
                              0, 0, pdfPage.Width, pdfPage.Height);
            }

            // The file is written only after every page has been built.
            pdf.Save(path);
        }
    }
}
