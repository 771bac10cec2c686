/*
 * A read-only column whose cells show the image that DataMemberBinding yields for the row (an
 * ImageSource, usually from a converter), drawn at ImageWidth by ImageHeight.
 */
using System.Windows;
using System.Windows.Controls;

namespace PETheme.Controls
{
    public class GridImageColumn : GridColumn
    {
        public GridImageColumn()
        {
            IsReadOnly = true;
        }

        public double ImageWidth { get; set; } = double.NaN;

        public double ImageHeight { get; set; } = double.NaN;

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            Image image = new Image
            {
                Width = ImageWidth,
                Height = ImageHeight,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            if (DataMemberBinding != null)
                image.SetBinding(Image.SourceProperty, DataMemberBinding);

            return image;
        }
    }
}
