/*
 * Holds, in read-only fields set once by the constructor, an image URI and the width and height it
 * should be cached at.
 */
using System;

namespace XBMCRemote7.Performance.Cache
{
    public class ImageCacheWorkItem
    {
        public readonly Uri ImageUri;
        public readonly int DesiredWidth;
        public readonly int DesiredHeight;

        /// <summary>
        /// Parameters come in as width then height, and each is stored as passed with no range
        /// check.
        /// </summary>
        public ImageCacheWorkItem(Uri imageUri, int desiredWidth, int desiredHeight )
        {
            ImageUri = imageUri;
            DesiredHeight = desiredHeight;
            DesiredWidth = desiredWidth;
        }
    }
}
