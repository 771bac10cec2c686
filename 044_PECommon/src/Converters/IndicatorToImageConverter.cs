/*
 * Turns a row's IndicatorType into the small mark of the indicator column: a coloured dot for a
 * flat row and for a row whose analysis has its own additional values, nothing otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PECore;

namespace PECommon.Converters
{
    public class IndicatorToImageConverter : IValueConverter
    {
        private static readonly ImageSource FlatRowImage = Dot(Colors.SteelBlue);
        private static readonly ImageSource DiferentAdditionalValuesImage = Dot(Colors.DarkOrange);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IndicatorType))
                return null;

            switch ((IndicatorType)value)
            {
                case IndicatorType.FlatRow:
                    return FlatRowImage;
                case IndicatorType.DiferentAdditionalValues:
                    return DiferentAdditionalValuesImage;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static ImageSource Dot(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            var image = new DrawingImage(new GeometryDrawing(brush, null, new EllipseGeometry(new Point(8, 8), 6, 6)));
            image.Freeze();
            return image;
        }
    }
}
