/*
 * Gives movie groups a converter type that takes all its behavior from GroupToBrushValueConverter.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Data;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.LongListHelpers
{
    public class MovieGroupToBrushValueConverter : GroupToBrushValueConverter
    {
    }
}
