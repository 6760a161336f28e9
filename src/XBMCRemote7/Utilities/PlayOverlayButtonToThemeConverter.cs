/*
 * Supplies the play overlay image for data bindings. The image is chosen from the current phone
 * theme, and the bound value is ignored. The dark theme gets the black image and any other theme
 * gets the white one. Converting back is not supported and yields null. A new BitmapImage is
 * created on each call.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace XBMCRemote7.Utilities
{
    public class PlayOverlayButtonToThemeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage target = null;
            
            if(ThemeUtils.GetCurrentTheme() == Theme.Dark)
            {
                target = new BitmapImage(new Uri("/XBMCRemote7;component/Images/PlayOverlay_Black.png", UriKind.Relative));
            }
            else
            {
                target = new BitmapImage(new Uri("/XBMCRemote7;component/Images/PlayOverlay_White.png", UriKind.Relative));
            }

            return target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }
}
