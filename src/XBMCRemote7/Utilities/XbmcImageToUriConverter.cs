/*
 * Builds a URI for a bound relative image path with MakeXbmcImageUri, from the IP address and port
 * currently held by CurrentXbmc.XboxMediaCenter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace XBMCRemote7.Utilities
{
    public class XbmcImageToUriConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts to a null string, but a value that is not a string throws
            // InvalidCastException.
            string relativeUri = (string)value;
            return XBMCJsonRpcAsync.Utilities.XbmcUtilities.MakeXbmcImageUri(CurrentXbmc.XboxMediaCenter.IpAddress, CurrentXbmc.XboxMediaCenter.Port, relativeUri);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
