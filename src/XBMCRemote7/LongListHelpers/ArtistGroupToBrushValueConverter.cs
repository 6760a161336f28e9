/*
 * Adds nothing to GroupToBrushValueConverter, so artist groups use its conversion unchanged.
 */
using System.Windows.Data;

namespace XBMCRemote7.LongListHelpers
{
    public class ArtistGroupToBrushValueConverter : GroupToBrushValueConverter
    {
    }
}
