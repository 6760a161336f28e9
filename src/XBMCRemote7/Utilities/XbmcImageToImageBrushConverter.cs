/*
 * Turns an XBMC image value into an ImageBrush for binding by delegating to
 * XbmcImageToBitmapImageConverter and wrapping its result.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace XBMCRemote7.Utilities
{
    public class XbmcImageToImageBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var bitmapImageConverter = new XbmcImageToBitmapImageConverter();

            // Conversion to BitmapImage will be carried out by the BitmapImage converter
            var image = bitmapImageConverter.Convert(value, null, parameter, null) as BitmapImage;

            // When the inner result is not a BitmapImage, the brush gets a null ImageSource.
            return new ImageBrush { ImageSource = image };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
