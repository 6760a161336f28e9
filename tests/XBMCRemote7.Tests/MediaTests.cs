using System.Linq;
using XBMCJsonRpcAsync;
using Xunit;

namespace XBMCRemote7.Tests
{
    // J7-J11: browsing the library, playing from it, now playing and the remote
    public class MediaTests : PhoneTest
    {
        [Fact]
        public void MoviesAreGroupedByFirstLetterAndTheThumbnailPlaysOne()
        {
            StartConnected();
            Phone.Tap("movies");
            // Everything above the "#" group heading is dropped, and each row is cut before its
            // description opening, so only the group headings and indented titles are compared.
            var lines = Lines.SkipWhile(line => line != "#").ToArray();
            // Titles starting with a digit fall under "#" and the others under their lowercase
            // first letter; "The Matrix" is listed under "t", not "m".
            Assert.Equal(new[] { "#", "  2001: A Space Odyssey", "  28 Weeks Later", "a", "  Alien", "b", "  Blade Runner", "t", "  The Matrix" },
                lines.Select(line => line.Split(new[] { " A voyage", " The rage", " In space", " Man has", " Free your" }, 2, System.StringSplitOptions.None)[0]));

            // Tapping a thumbnail plays the movie without opening it, which is why Address is
            // still the browser afterwards.
            Phone.Tap("LongListSelectorMovies", "Alien");
            // The playlist is replaced by the tapped movie alone.
            Assert.Equal(new[] { "Alien" }, Xbmc.PlaylistLabels);
            Assert.True(Xbmc.Playing);
            Assert.Equal("/Views/Movies/MovieBrowserByName.xaml", Address);
        }

        [Fact]
        public void MusicOpensArtistsAlbumsAndSongsAndPlaysEach()
        {
            StartConnected();
            Phone.Tap("music");
            Assert.Equal(new[] { "  Daft Punk", "  Miles Davis" }, Lines.Where(line => line.StartsWith("  ")));
            // Tapping an artist queues all of that artist's songs, in album order.
            Phone.Tap("LongListSelectorArtists", "Miles Davis");
            Assert.Equal(new[] { "So What", "Freddie Freeloader", "Blue in Green" }, Xbmc.PlaylistLabels);

            // Selecting navigates, passing the id and the URL-escaped label in the query.
            Phone.Select("LongListSelectorArtists", "Daft Punk");
            Assert.Equal("/Views/Music/MusicView.xaml?artistId=1&artistLabel=Daft%20Punk", Address);
            Assert.Equal(new[] { "  Discovery", "  Homework" }, Lines.Where(line => line.StartsWith("  ")));
            Phone.Select("ListBoxAlbums", "Homework");
            // The selected album is marked with "> " and its songs are listed, indented, beneath
            // it.
            Assert.Equal(new[] { "  Discovery", "> Homework", "  Da Funk", "  Revolution 909" }, Lines.Where(line => line.StartsWith("  ") || line.StartsWith("> ")));

            // Tapping another album plays its songs but leaves the expanded album's songs on
            // screen.
            Phone.Tap("ListBoxAlbums", "Discovery");
            Assert.Equal(new[] { "One More Time", "Aerodynamic", "Digital Love" }, Xbmc.PlaylistLabels);
            Assert.Contains("  Da Funk", Lines);
            Phone.Tap("ListBoxSongs", "Da Funk");
            Assert.Equal(new[] { "Da Funk" }, Xbmc.PlaylistLabels);
        }

        [Fact]
        public void TvShowOpensWithItsCachedFanartSeasonsEpisodesAndDetails()
        {
            StartConnected();
            Phone.Tap("television");
            Assert.Equal(new[] { "  Doctor Who", "  The Office" }, Lines.Where(line => line.StartsWith("  ")));
            Phone.Select("LongListSelectorTvShows", "The Office");
            Assert.Equal(new[] { "  Season 1", "  Season 2" }, Lines.Where(line => line.StartsWith("  ")));

            Phone.Select("ListBoxSeasons", "Season 2");
            // The first indented line is skipped, so only the season's episodes are compared.
            Assert.Equal(new[] { "  The Dundies", "  Sexual Harassment", "  Office Olympics" }, Lines.Where(line => line.StartsWith("  ")).Skip(1));
            Phone.Select("ListBoxEpisodes", "Sexual Harassment");
            // The details block starts at its marker: title, then label and value pairs for season
            // and episode, with the plot as the last line.
            var details = Lines.SkipWhile(line => line != "-- episode --").ToArray();
            Assert.Equal(new[] { "-- episode --", "Sexual Harassment", "season", "2", "episode", "2" }, details.Take(6));
            Assert.Equal("Corporate sends a lawyer.", details.Last());

            Phone.Tap("ListBoxEpisodes", "Office Olympics");
            Assert.Equal(new[] { "Office Olympics" }, Xbmc.PlaylistLabels);

            // the fanart was cached when the show first opened: now it shows from the cache
            Phone.Back();
            Phone.Select("LongListSelectorTvShows", "The Office");
            // The second line is the fanart, rendered by the phone as an image of its pixel size.
            Assert.Equal("[image 960x800]", Lines[1]);
        }

        [Fact]
        public void NowPlayingFollowsXbmcAndItsButtonsControlThePlayer()
        {
            StartConnected();
            Phone.Tap("music");
            Phone.Select("LongListSelectorArtists", "Daft Punk");
            Phone.Tap("ListBoxAlbums", "Discovery");
            // Two Backs return from the album list to Home with Discovery still playing.
            Phone.Back();
            Phone.Back();
            Phone.Tap("now playing");
            Phone.Wait(1.2);
            var playedTime = Lines[2];
            Assert.Matches(@"^0:\d\d / 5:20$", playedTime);
            // The played-time line changes between polls, so it is taken out and the six stable
            // lines are compared.
            Assert.Equal(new[] { "-- now playing --", "One More Time", "-- playlist --", "  One More Time", "  Aerodynamic", "  Digital Love" }, Lines.Skip(1).Take(7).Where(line => line != playedTime));
            Assert.Contains("[play/pause AppBarIconPause.png]", Lines.Last());
            Phone.Wait(1.2);
            // After another poll the played time has moved on.
            Assert.NotEqual(playedTime, Lines[2]);

            Phone.Tap("play/pause");
            Phone.Wait(1.2);
            Assert.True(Xbmc.Paused);
            // While paused the button shows the play icon.
            Assert.Contains("[play/pause AppBarIconPlay.png]", Lines.Last());
            Phone.Tap("next");
            Phone.Wait(1.2);
            Assert.Equal("Aerodynamic", Lines[3]);
            Phone.Tap("previous");
            Assert.Equal(0, Xbmc.CurrentIndex);
            Phone.Tap("stop");
            Assert.False(Xbmc.Playing);

            // a movie started elsewhere leaves the audio playlist that the page follows empty
            new XboxMediaCenter("127.0.0.1", Xbmc.Port, "", "").Control.PlayMovie(4, null);
            Phone.Wait(1.2);
            Assert.DoesNotContain("  Aerodynamic", Lines);
            Phone.Back();
        }

        [Fact]
        public void EachRemoteButtonReachesXbmcAsItsAction()
        {
            StartConnected();
            Phone.Tap("remote");
            var buttons = new[] { "ok", "up", "left", "right", "down", "back", "mute", "info", "toggle", "vol +", "vol -", "menu", "home", "prev", "rew", "play", "pause", "next", "stop", "ff" };
            foreach (var button in buttons)
            {
                Phone.Tap(button);
            }

            Assert.Equal(new[] { "action 7", "action 3", "action 1", "action 2", "action 4", "action 9", "action 91", "action 11", "action 18", "action 88", "action 89", "action 117",
                "builtin ActivateWindow(Home)", "action 15", "action 78", "action 79", "action 12", "action 14", "action 13", "action 77" }, Xbmc.Commands);
        }
    }
}
