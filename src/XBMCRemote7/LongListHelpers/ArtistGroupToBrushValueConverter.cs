using System.Windows.Data;

namespace XBMCRemote7.LongListHelpers
{
    public partial class ArtistGroupToBrushValueConverter : IValueConverter
    {
    }
}
