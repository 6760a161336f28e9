/*
 * Queries the video and audio libraries. Each method combines the caller's parameters with the
 * sort and range settings and any id filter through SortParameters.Merge, then posts one JSON-RPC
 * method. The reply array under a per-type key is parsed into MediaItem subclasses, with Id read
 * from a per-type field. The callback gets the list, an empty list when the key is absent, or null
 * on any failure.
 */
using System;
using System.Collections.Generic;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Media;

namespace XBMCJsonRpcAsync.Library
{
    public class VideoLibrary
    {
        private readonly XboxMediaCenter _xbmc;

        internal VideoLibrary(XboxMediaCenter xbmc)
        {
            _xbmc = xbmc;
        }

        public void GetMovies(SortParameters sort, Dictionary<string, object> parameters, Action<List<Movie>, object> callback, object userState = null)
        {
            // For example, parameters {"fields": [...]} with a label sort become {"fields": [...],
            // "sort": {"method": "label", ...}} plus any start and end.
            JsonHttpClient.Post(_xbmc, "VideoLibrary.GetMovies", SortParameters.Merge(sort, parameters), MediaItem.Parser<Movie>("movies", "movieid"), callback, userState);
        }

        public void GetTvShows(SortParameters sort, Dictionary<string, object> parameters, Action<List<TvShow>, object> callback, object userState = null)
        {
            JsonHttpClient.Post(_xbmc, "VideoLibrary.GetTvShows", SortParameters.Merge(sort, parameters), MediaItem.Parser<TvShow>("tvshows", "tvshowid"), callback, userState);
        }

        public void GetSeasons(int tvShowId, SortParameters sort, Dictionary<string, object> parameters, Action<List<Season>, object> callback, object userState = null)
        {
            // Seasons take their Id from the "season" field, so Id holds the season number.
            JsonHttpClient.Post(_xbmc, "VideoLibrary.GetSeasons", SortParameters.Merge(sort, parameters, "tvshowid", tvShowId), MediaItem.Parser<Season>("seasons", "season"), callback, userState);
        }

        public void GetEpisodes(int tvShowId, int season, SortParameters sort, Dictionary<string, object> parameters, Action<List<Episode>, object> callback, object userState = null)
        {
            // The tvshowid and season filters are merged last, so they replace any same-named
            // entries in parameters.
            JsonHttpClient.Post(_xbmc, "VideoLibrary.GetEpisodes", SortParameters.Merge(sort, parameters, "tvshowid", tvShowId, "season", season), MediaItem.Parser<Episode>("episodes", "episodeid"), callback, userState);
        }
    }

    public class AudioLibrary
    {
        private readonly XboxMediaCenter _xbmc;

        internal AudioLibrary(XboxMediaCenter xbmc)
        {
            _xbmc = xbmc;
        }

        public void GetArtists(SortParameters sort, Dictionary<string, object> parameters, Action<List<Artist>, object> callback, object userState = null)
        {
            JsonHttpClient.Post(_xbmc, "AudioLibrary.GetArtists", SortParameters.Merge(sort, parameters), MediaItem.Parser<Artist>("artists", "artistid"), callback, userState);
        }

        public void GetAlbumsByArtist(int artistId, SortParameters sort, Dictionary<string, object> parameters, Action<List<Album>, object> callback, object userState = null)
        {
            // Albums come from AudioLibrary.GetAlbums narrowed by "artistid".
            JsonHttpClient.Post(_xbmc, "AudioLibrary.GetAlbums", SortParameters.Merge(sort, parameters, "artistid", artistId), MediaItem.Parser<Album>("albums", "albumid"), callback, userState);
        }

        public void GetSongsByAlbum(int albumId, SortParameters sort, Dictionary<string, object> parameters, Action<List<Song>, object> callback, object userState = null)
        {
            JsonHttpClient.Post(_xbmc, "AudioLibrary.GetSongs", SortParameters.Merge(sort, parameters, "albumid", albumId), MediaItem.Parser<Song>("songs", "songid"), callback, userState);
        }
    }
}
