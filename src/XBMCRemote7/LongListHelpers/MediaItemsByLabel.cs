/*
 * Sorts the media items by label and files them into one group per character of
 * "#abcdefghijklmnopqrstuvwxyz", kept in that order. All 27 groups are created up front, so
 * letters with no items still appear as empty groups. Each group keeps its items in label order,
 * because items are added in sorted order.
 */
using System.Collections.Generic;

namespace XBMCRemote7.LongListHelpers
{
    public class MediaItemsByLabel<T> : List<MediaItemsInGroup<T>> where T : XBMCJsonRpcAsync.Media.MediaItem
    {
        private const string Groups = "#abcdefghijklmnopqrstuvwxyz";

        public MediaItemsByLabel(IEnumerable<T> allMediaItems)
        {
            var sortedMediaItems = new List<T>(allMediaItems);
            sortedMediaItems.Sort(XBMCJsonRpcAsync.Media.MediaItem.CompareByLabel);
            var groupDictionary = new Dictionary<string, MediaItemsInGroup<T>>();

            MediaItemsInGroup<T> itemsInGroup;
            foreach (var groupChar in Groups)
            {
                itemsInGroup = new MediaItemsInGroup<T>(groupChar.ToString());
                Add(itemsInGroup);
                groupDictionary[groupChar.ToString()] = itemsInGroup;
            }

            foreach (var mediaItem in sortedMediaItems)
            {
                // GetLabelKey must return one of the 27 one-character group keys; any other key
                // makes the dictionary lookup throw KeyNotFoundException.
                groupDictionary[XBMCJsonRpcAsync.Media.MediaItem.GetLabelKey(mediaItem)].Add(mediaItem);
            }
        }

    }
}
