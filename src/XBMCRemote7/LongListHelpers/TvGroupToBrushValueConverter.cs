/*
 * Adds nothing to the base converter, so brushes are picked identically.
 */
namespace XBMCRemote7.LongListHelpers
{
    public class TvGroupToBrushValueConverter : GroupToBrushValueConverter
    {
    }
}
