/*
 * Binding converter that turns an XBMC image path into a cached image of the size given in the
 * binding parameter. It builds the URI from the current connection's address and port. A null or
 * empty path yields null, and converting back always yields null.
 */
using System;
using System.Windows.Data;
using XBMCJsonRpcAsync.Utilities;
using XBMCRemote7.Performance.Cache;

namespace XBMCRemote7.Utilities
{
    public class XbmcImageToBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var image = (string)value;
            if (string.IsNullOrEmpty(image))
            {
                //this does not need to be cached
                return null;
            }
            // The parameter must be "width,height" text; for example "960,800" gives width 960 and
            // height 800, and a value without a comma fails on size[1].
            string[] size = ((string)parameter).Split(new[] { ',' });
            var width = System.Convert.ToInt32(size[0]);
            var height = System.Convert.ToInt32(size[1]);
            var uri = XbmcUtilities.MakeXbmcImageUri(CurrentXbmc.XboxMediaCenter.IpAddress, CurrentXbmc.XboxMediaCenter.Port, image);
            return ImageCacheManager.GetImage(uri, width, height);

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
