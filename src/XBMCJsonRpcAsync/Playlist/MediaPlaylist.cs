/*
 * Reads the current items of the video or audio playlist, posting the prefix plus ".GetItems", for
 * example "VideoPlaylist.GetItems". Missing fields fall back to defaults: no "items" gives an
 * empty list, no "current" gives 0 and no "paused" gives false, so such a reply still yields a
 * Playlist. Items map onto PlaylistItem by name, which fills only Label.
 */
using System;
using System.Collections.Generic;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Data;

namespace XBMCJsonRpcAsync.Playlist
{
    // the video or the audio playlist, by method prefix
    public class MediaPlaylist
    {
        private readonly XboxMediaCenter _xbmc;
        private readonly string _prefix;

        internal MediaPlaylist(XboxMediaCenter xbmc, string prefix)
        {
            _xbmc = xbmc;
            _prefix = prefix;
        }

        public void GetItems(Action<Data.Playlist, object> callback, object userState = null)
        {
            JsonHttpClient.Post(_xbmc, _prefix + ".GetItems", null, r => new Data.Playlist
            {
                PlaylistItems = r["items"] == null ? new List<PlaylistItem>() : r["items"].ToObject<List<PlaylistItem>>(),
                CurrentIndex = (int?)r["current"] ?? 0,
                Paused = (bool?)r["paused"] ?? false
            }, callback, userState);
        }
    }
}
