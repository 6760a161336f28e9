/*
 * A list of media items that carries a group key and reports whether it holds any items, so it can
 * serve as one group in a grouped list.
 */
using System.Collections.Generic;
using System.Windows.Data;

using Microsoft.Phone.Controls;
using XBMCJsonRpcAsync.Media;

namespace XBMCRemote7.LongListHelpers
{
    public class MediaItemsInGroup<T> : List<T> where T : MediaItem
    {

        public MediaItemsInGroup(string category)
        {
            this.Key = category;
        }

        public string Key { get; set; }

        public bool HasItems { get { return this.Count > 0; } }


    }
}
