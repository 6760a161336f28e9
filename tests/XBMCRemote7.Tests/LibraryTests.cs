/*
 * Tests the XBMCJsonRpcAsync client directly against an XbmcServer built from the shared library
 * file, with no phone app involved. xUnit makes a new instance for each test, so each test gets
 * its own server, and Dispose shuts that server down. Every asynchronous call goes through Wait,
 * which turns the callback into a blocking result. The tests also read the server's recorded state
 * (playlist, pause, commands) to see that calls reached it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using XBMCJsonRpcAsync;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Control;
using XBMCJsonRpcAsync.Data;
using XBMCJsonRpcAsync.Media;
using XBMCJsonRpcAsync.Utilities;
using XbmcStandIn;
using Xunit;

namespace XBMCRemote7.Tests
{
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// This is the library file the phone tests use, so its titles, and the alien.png beside
        /// it, are known here.
        /// </summary>
        private static readonly string LibraryPath = PhoneTest.LibraryPath;
        private readonly XbmcServer _server;
        private readonly XboxMediaCenter _xbmc;

        public LibraryTests()
        {
            _server = new XbmcServer(LibraryPath);
            // Port 0 is passed, and the port actually in use is read back from _server.Port for
            // the client.
            _server.Start(0);
            _xbmc = new XboxMediaCenter("127.0.0.1", _server.Port, "", "");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        // calls the library and waits for its callback
        private static T Wait<T>(Action<Action<T, object>> call) where T : class
        {
            // TrySetResult keeps only the first callback and ignores its user state. A null result
            // passes through, which FailuresEndInNull relies on. Ten seconds without any callback
            // fails the test.
            var done = new TaskCompletionSource<T>();
            call((result, userState) => done.TrySetResult(result));
            Assert.True(done.Task.Wait(10000), "no callback");
            return done.Task.Result;
        }

        [Fact]
        public void LibraryQueriesSortSliceAndLookUp()
        {
            // Only year is requested, so Year is filled while Plot stays null.
            var fields = new Dictionary<string, object> { { "fields", new[] { "year" } } };
            // Sorted by label with start 1 and end 3, two movies come back: the first sorted movie
            // is skipped and the end index is exclusive.
            var movies = Wait<List<Movie>>(cb => _xbmc.VideoLibrary.GetMovies(new SortParameters("label", "ascending", 1, 3), fields, cb));
            Assert.Equal(new[] { "28 Weeks Later", "Alien" }, movies.Select(m => m.Label));
            Assert.Equal(new[] { 1, 3 }, movies.Select(m => m.Id));
            Assert.Equal(2007, movies[0].Year);
            Assert.Null(movies[0].Plot);
            Assert.Equal("special://masterprofile/Thumbnails/Video/alien.png", movies[1].Thumbnail);

            var shows = Wait<List<TvShow>>(cb => _xbmc.VideoLibrary.GetTvShows(new SortParameters("label", "descending"), null, cb));
            Assert.Equal(new[] { "The Office", "Doctor Who" }, shows.Select(s => s.Label));
            // Because the sort is descending, shows[0] is The Office.
            var seasons = Wait<List<Season>>(cb => _xbmc.VideoLibrary.GetSeasons(shows[0].Id, new SortParameters("label"), null, cb));
            Assert.Equal(new[] { 1, 2 }, seasons.Select(s => s.Id));
            var episodeFields = new Dictionary<string, object> { { "fields", new[] { "season", "episode", "runtime" } } };
            // Season 2 of that show has three episodes, numbered 1 to 3. Runtime arrives as the
            // string 22.
            var episodes = Wait<List<Episode>>(cb => _xbmc.VideoLibrary.GetEpisodes(shows[0].Id, 2, new SortParameters("episodeid", "ascending"), episodeFields, cb));
            Assert.Equal(new[] { "The Dundies", "Sexual Harassment", "Office Olympics" }, episodes.Select(e => e.Label));
            Assert.Equal(new[] { 1, 2, 3 }, episodes.Select(e => e.EpisodeNumber));
            Assert.Equal(2, episodes[2].Season);
            Assert.Equal("22", episodes[2].Runtime);

            // A null start and end leave the list unsliced.
            var artists = Wait<List<Artist>>(cb => _xbmc.AudioLibrary.GetArtists(new SortParameters("label", "ascending", null, null), null, cb));
            Assert.Equal(new[] { "Daft Punk", "Miles Davis" }, artists.Select(a => a.Label));
            var albums = Wait<List<Album>>(cb => _xbmc.AudioLibrary.GetAlbumsByArtist(artists[0].Id, new SortParameters("label", "ascending"), null, cb));
            Assert.Equal(new[] { "Discovery", "Homework" }, albums.Select(a => a.Label));
            // In the ascending order asserted above, albums[1] is Homework.
            var songs = Wait<List<Song>>(cb => _xbmc.AudioLibrary.GetSongsByAlbum(albums[1].Id, new SortParameters("label", "ascending"), null, cb));
            Assert.Equal(new[] { "Da Funk", "Revolution 909" }, songs.Select(s => s.Label));
        }

        [Fact]
        public void PlayAlbumThenControlThePlayer()
        {
            // Playing album 1 makes only the audio player active and puts three songs on the
            // server's playlist.
            Assert.NotNull(Wait<CommandSuccessful>(cb => _xbmc.Control.PlayAlbum(1, cb)));
            var players = Wait<ActivePlayers>(cb => _xbmc.Player.GetActivePlayers(cb));
            Assert.True(players.IsAudioPlayerActive);
            Assert.False(players.IsVideoPlayerActive);
            Assert.Equal(new[] { "One More Time", "Aerodynamic", "Digital Love" }, _server.PlaylistLabels);
            // The regex lets up to nine seconds of play pass before the played time is read.
            Assert.Matches(new Regex(@"^0:0\d / 5:20$"), Wait<PlayedTime>(cb => _xbmc.AudioPlayer.GetPlayedTime(cb)).TimeFormattedString);

            // PlayPause toggles: the first call pauses and the second resumes.
            Assert.NotNull(Wait<CommandSuccessful>(cb => _xbmc.AudioPlayer.PlayPause(cb)));
            Assert.True(_server.Paused);
            Wait<CommandSuccessful>(cb => _xbmc.AudioPlayer.PlayPause(cb));
            Assert.False(_server.Paused);

            Assert.NotNull(Wait<CommandSuccessful>(cb => _xbmc.AudioPlayer.SkipNext(cb)));
            // After SkipNext the playlist points at its second item, index 1.
            Assert.Equal(1, Wait<Playlist>(cb => _xbmc.AudioPlaylist.GetItems(cb)).CurrentIndex);

            Assert.NotNull(Wait<CommandSuccessful>(cb => _xbmc.AudioPlayer.Stop(cb)));
            players = Wait<ActivePlayers>(cb => _xbmc.Player.GetActivePlayers(cb));
            Assert.False(players.IsAudioPlayerActive || players.IsVideoPlayerActive);
        }

        [Fact]
        public void PlayMovieShowsPlaylistAndPlayedTime()
        {
            // Starting movie 4 gives a one-item video playlist at index 0, not paused.
            Wait<CommandSuccessful>(cb => _xbmc.Control.PlayMovie(4, cb));
            var playlist = Wait<Playlist>(cb => _xbmc.VideoPlaylist.GetItems(cb));
            Assert.Equal("Blade Runner", playlist.PlaylistItems.Single().Label);
            Assert.Equal(0, playlist.CurrentIndex);
            Assert.False(playlist.Paused);

            var first = Wait<PlayedTime>(cb => _xbmc.VideoPlayer.GetPlayedTime(cb));
            Assert.Matches(new Regex(@"^0:0\d / 1:57:00$"), first.TimeFormattedString);
            // Waiting 1.2 seconds lets the played time advance between the two reads.
            Thread.Sleep(1200);
            var later = Wait<PlayedTime>(cb => _xbmc.VideoPlayer.GetPlayedTime(cb));
            Assert.True(later.Time > first.Time);
        }

        [Fact]
        public void RemoteButtonsReachXbmc()
        {
            // These calls take no callback, so the loop polls the server's command log every 50
            // ms, for at most 100 tries (five seconds), until both commands arrive.
            _xbmc.VirtualRemote.SendAction(VirtualRemote.KeyCode.Enter);
            _xbmc.VirtualRemote.SendExec(VirtualRemote.Home);
            for (var i = 0; i < 100 && _server.Commands.Length < 2; i++)
            {
                Thread.Sleep(50);
            }
            Assert.Contains("action 7", _server.Commands);
            Assert.Contains("builtin ActivateWindow(Home)", _server.Commands);
        }

        [Fact]
        public void ImageGetReturnsTheFileOr404()
        {
            // The expected bytes come from alien.png beside the library file. A thumbnail path
            // that does not exist gives 404.
            var bytes = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(LibraryPath), "alien.png"));
            var found = Get(XbmcUtilities.MakeXbmcImageUri("127.0.0.1", _server.Port, "special://masterprofile/Thumbnails/Video/alien.png"));
            Assert.Equal(200, found.Item1);
            Assert.Equal(bytes, found.Item2);
            Assert.Equal(404, Get(XbmcUtilities.MakeXbmcImageUri("127.0.0.1", _server.Port, "special://masterprofile/Thumbnails/Video/none.png")).Item1);
        }

        private static Tuple<int, byte[]> Get(Uri uri)
        {
            var done = new TaskCompletionSource<Tuple<int, byte[]>>();
            var state = new object();
            // A fresh state object is passed, and the result is accepted only when the callback
            // hands back that same object. Otherwise the task gets null and the test fails.
            JsonHttpClient.Get(uri, (status, body, userState, bytes) => done.TrySetResult(userState == state ? Tuple.Create(status, bytes) : null), "", "", state, false, true);
            Assert.True(done.Task.Wait(10000), "no callback");
            return done.Task.Result;
        }

        [Fact]
        public void FailuresEndInNull()
        {
            // Binding a listener to port 0 and then stopping it gives a port with nothing
            // listening, so the ping ends in null.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Assert.Null(Wait<PingResponse>(cb => new XboxMediaCenter("127.0.0.1", closedPort, "", "").Ping(cb)));

            // A server with credentials gives null for an empty login and answers Pong for the
            // right one. The using block disposes it.
            using (var secured = new XbmcServer(LibraryPath, "xbmc", "secret"))
            {
                secured.Start(0);
                Assert.Null(Wait<PingResponse>(cb => new XboxMediaCenter("127.0.0.1", secured.Port, "", "").Ping(cb)));
                Assert.True(Wait<PingResponse>(cb => new XboxMediaCenter("127.0.0.1", secured.Port, "xbmc", "secret").Ping(cb)).Pong);
            }

            // An unknown show id gives null rather than an empty list.
            Assert.Null(Wait<List<Season>>(cb => _xbmc.VideoLibrary.GetSeasons(99, null, null, cb)));
        }
    }
}
