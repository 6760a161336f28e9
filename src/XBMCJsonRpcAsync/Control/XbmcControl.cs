/*
 * Starts playback of a library item through a single JSON-RPC method, XBMC.Play; each public
 * method only picks the id field to send. The reply goes through CommandSuccessful.FromResult, so
 * the callback gets an object on success and null on any failure.
 */
using System;
using System.Collections.Generic;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Data;

namespace XBMCJsonRpcAsync.Control
{
    public class XbmcControl
    {
        private readonly XboxMediaCenter _xbmc;

        internal XbmcControl(XboxMediaCenter xbmc)
        {
            _xbmc = xbmc;
        }

        public void PlayMovie(int movieId, Action<CommandSuccessful, object> callback, object userState = null)
        {
            Play("movieid", movieId, callback, userState);
        }

        /// <summary>
        /// Only episodeId reaches the request; tvShowId and season have no effect on it.
        /// </summary>
        public void PlayEpisode(int tvShowId, int season, int episodeId, Action<CommandSuccessful, object> callback, object userState = null)
        {
            Play("episodeid", episodeId, callback, userState);
        }

        public void PlaySong(int songId, Action<CommandSuccessful, object> callback, object userState = null)
        {
            Play("songid", songId, callback, userState);
        }

        public void PlayAlbum(int albumId, Action<CommandSuccessful, object> callback, object userState = null)
        {
            Play("albumid", albumId, callback, userState);
        }

        public void PlayArtist(int artistId, Action<CommandSuccessful, object> callback, object userState = null)
        {
            Play("artistid", artistId, callback, userState);
        }

        private void Play(string idField, int id, Action<CommandSuccessful, object> callback, object userState)
        {
            // For example, PlayMovie(12) posts params {"movieid": 12}.
            JsonHttpClient.Post(_xbmc, "XBMC.Play", new Dictionary<string, object> { { idField, id } }, CommandSuccessful.FromResult, callback, userState);
        }
    }
}
