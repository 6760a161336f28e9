using System;
using System.Windows.Data;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using XBMCJsonRpcAsync.Utilities;
using XBMCRemote7.Performance.Cache;

namespace XBMCRemote7.Utilities
{
  public class XbmcImageToBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var Image = (string)value;
            if (string.IsNullOrEmpty(Image))
            {
                //this does not need to be cached
                return null;
            }
            string[] p = ((string)parameter).Split(new[] { ',' });
            var myWidth = System.Convert.ToInt32(p[0]);
            var myHeight = System.Convert.ToInt32(p[1]);
            var uri = XbmcUtilities.MakeXbmcImageUri(CurrentXbmc.XboxMediaCenter.IpAddress, CurrentXbmc.XboxMediaCenter.Port, Image);
            return ImageCacheManager.GetImage(uri, myWidth, myHeight); ;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
