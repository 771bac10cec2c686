/*
 * A small picture of a material for lists and combo boxes: the same swatch the legend draws
 * (fill, pattern and a thin outline), painted through WpfDetailCanvas at a fixed number of pixels
 * per drawing millimetre, so the pattern keeps its density whatever the swatch's size.
 */
using System.Windows;
using System.Windows.Media;
using PEActs;
using PEDetail;

namespace PEDetailView
{
    /// <summary>Мостра на материала - запълване, шарка и контур.</summary>
    public sealed class MaterialSwatch : FrameworkElement
    {
        /// <summary>Pixels per drawing millimetre; 72 × 28 pixels show 30 × 11.7 mm.</summary>
        private const double PixelsPerUnit = 2.4;

        private readonly DetailMaterial _material;

        public MaterialSwatch(DetailMaterial material) : this(material, 28, 16)
        {
        }

        public MaterialSwatch(DetailMaterial material, double width, double height)
        {
            _material = material;
            Width = width;
            Height = height;
            VerticalAlignment = VerticalAlignment.Center;
        }

        protected override void OnRender(DrawingContext context)
        {
            if (_material == null) return;
            FontFamily family = TryFindResource("PE.Font.Text") as FontFamily ?? new FontFamily("Segoe UI");
            context.PushTransform(new ScaleTransform(PixelsPerUnit, PixelsPerUnit));
            SketchBounds box = SketchBounds.FromPoints(new SketchPoint(0, 0),
                new SketchPoint(ActualWidth / PixelsPerUnit, ActualHeight / PixelsPerUnit));
            DetailRenderer.DrawSwatch(new WpfDetailCanvas(context, family, VisualTreeHelper.GetDpi(this).PixelsPerDip), _material, box);
            context.Pop();
        }
    }
}
