using System.IO.IsolatedStorage;
using System.Linq;
using Newtonsoft.Json.Linq;
using XBMCRemote7.Performance.Cache;
using XBMCRemote7.Utilities;
using Xunit;

namespace XBMCRemote7.Tests
{
    // the movie details and settings screens
    public class SettingsTests : PhoneTest
    {
        [Fact]
        public void SelectingAMovieShowsItsDetailsAndCachedPoster()
        {
            // a second movie named Alien, whose poster is no image
            UseLibrary(library =>
            {
                // The clone keeps the title Alien; a new id and year tell it apart, and its poster
                // points at broken.png, which holds text.
                var alien = (JObject)library["movies"][2].DeepClone();
                alien["movieid"] = 6;
                alien["year"] = 2099;
                alien["thumbnail"] = "special://masterprofile/Thumbnails/Video/broken.png";
                ((JArray)library["movies"]).Add(alien);
            });
            StartConnected();
            Phone.Tap("movies");
            Phone.Select("LongListSelectorMovies", "Alien");

            // The query holds the movie's index range in the list and its label; the first Alien
            // is at index 2.
            Assert.Equal("/Views/Movies/MovieView.xaml?start=2&end=3&label=Alien", Address);
            Assert.Equal(new[] { "Alien", "[image 140x200]", "Horror", "1979", "117", "8.5", "Ridley Scott" }, Lines.Skip(2).Take(7));
            Assert.StartsWith("The crew of a commercial spacecraft", Lines.Last());

            // the other Alien opens once, and without the poster that could not be cached
            Phone.Back();
            Phone.Select("LongListSelectorMovies", "3");
            Assert.Equal("/Views/Movies/MovieView.xaml?start=3&end=4&label=Alien", Address);
            // No image line follows the title, since the broken poster was never cached.
            Assert.Equal(new[] { "Alien", "Horror", "2099" }, Lines.Skip(2).Take(3));
            Phone.Back();
            // A single Back reaches the browser, so the details page was pushed only once.
            Assert.Equal("/Views/Movies/MovieBrowserByName.xaml", Address);
        }

        [Fact]
        public void SettingsTurnTheHeadingsOnAndClearTheImageCache()
        {
            StartConnected();
            Phone.Tap("settings");
            // Headings are off by default, shown as an empty box.
            Assert.Contains("[ ] display media headings", Lines);
            // The screen shows the same count of cached images as the cache manager.
            Assert.Contains(ImageCacheManager.GetCountOfCachedImage().ToString(), Lines);
            Phone.Tap("display media headings");
            Assert.True(PersistentDataStorage.LoadSetting<bool>("DisplayMediaHeadings"));

            Phone.Back();
            Phone.Tap("music");
            Phone.Select("LongListSelectorArtists", "Daft Punk");
            // With headings on, the second line of the artist page is the artist's name.
            Assert.Equal("Daft Punk", Lines[1]);
            Phone.Back();
            Phone.Back();
            Phone.Tap("television");
            Phone.Select("LongListSelectorTvShows", "Doctor Who");
            Assert.Equal("Doctor Who", Lines[1]);

            Phone.Back();
            Phone.Back();
            Phone.Tap("settings");
            Phone.Tap("clear cache");
            // After clearing, the count line reads zero.
            Assert.Equal("0", Lines[4]);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Only the cache index file remains in the cache folder.
                Assert.Equal(new[] { "ImageCache.dat" }, store.GetFileNames("ImageCache/*"));
            }
        }
    }

    // against an XBMC that asks for a username and password
    public class CredentialTests : PhoneTest
    {
        public CredentialTests() : base("xbmc", "secret")
        {
        }

        [Fact]
        public void ConnectAndRecacheUseTheConnectionsUsername()
        {
            // Also answers OK to the connect and recache prompts.
            OkTo("Welcome", "We're now going", "Fantastic", "Would you like to connect", "recache");
            Phone.Start();
            AddConnection("den", "127.0.0.1", Xbmc.Port.ToString(), "xbmc", "secret");
            Phone.Tap("connections");
            Phone.Select("ListBoxConnections", "den");
            // Clearing the current connection makes connect build a new one from the saved entry.
            CurrentXbmc.XboxMediaCenter = null;
            Phone.Tap("connect");
            Phone.Back();
            Assert.Contains("connected", Lines);

            Phone.Tap("connections");
            Phone.Select("ListBoxConnections", "den");
            Phone.Tap("recache");
            Assert.Equal("/Views/HomePage.xaml", Address);
            Assert.Contains("connected", Lines);
            // No connection failure message was shown at any point.
            Assert.DoesNotContain(Phone.Shown, shown => shown.StartsWith("Unable to connect"));
        }
    }
}
