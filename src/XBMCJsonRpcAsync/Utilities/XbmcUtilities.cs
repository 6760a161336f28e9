/*
 * Builds an HTTP URL for an image under the host's /vfs/ path; this code inserts the image text
 * with no escaping.
 */
using System;

namespace XBMCJsonRpcAsync.Utilities
{
    public static class XbmcUtilities
    {
        public static Uri MakeXbmcImageUri(string ipAddress, int port, string image)
        {
            return new Uri(string.Format("http://{0}:{1}/vfs/{2}", ipAddress, port, image));
        }
    }
}
