/*
 * Converts a long-list group into a theme brush for a data binding, looked up by key in the
 * application resources. A value that is not an ICollection, null included, counts as an empty
 * group.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace XBMCRemote7.LongListHelpers
{
    //A group with items takes the accent brush, an empty group the chrome brush
    public class GroupToBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var group = value as ICollection;
            var brushKey = group != null && group.Count > 0 ? "PhoneAccentBrush" : "PhoneChromeBrush";
            return Application.Current.Resources[brushKey];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
