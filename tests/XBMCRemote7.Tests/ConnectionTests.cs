/*
 * Drives the whole app through the Phone host against the Xbmc server, as a user would: starting,
 * tapping, typing, selecting, closing, leaving and returning. Each test then checks the page
 * address, the messages logged in Phone.Shown, the screen lines, and what the app wrote through
 * PersistentDataStorage, TransientDataStorage and CurrentXbmc. Answers to message boxes are set up
 * with OkTo or by wrapping Phone.Answer before the action that shows them.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media.Imaging;
using XBMCRemote7.Utilities;
using Xunit;

namespace XBMCRemote7.Tests
{
    // J1-J6 and J13: the start, connections, caching, Home, leaving and returning
    public class ConnectionTests : PhoneTest
    {
        [Fact]
        public void StartShowsTheTrialNoticeAndTheMarketplaceLeavesTheAppUnpaid()
        {
            // The trial notice appears during Start, so its answer is set up beforehand. Agreeing
            // opens the marketplace, which the Phone host reports as not bought, so IsTrial stays
            // true.
            OkTo("Trial Mode");
            Phone.Start();

            Assert.Equal("/Views/HomePage.xaml", Address);
            Assert.StartsWith("Trial Mode: XBMC Remote7 is running in trial mode.", Phone.Shown[0]);
            Assert.StartsWith("marketplace", Phone.Shown[1]);
            Assert.True(PersistentDataStorage.LoadSetting<bool>("IsTrial"));
        }

        [Fact]
        public void FirstRunWelcomesAndOpensTheNewConnectionScreen()
        {
            OkTo("Welcome");
            Phone.Start();

            // The welcome is the second message, after the trial notice, and agreeing to it leads
            // to the add form.
            Assert.StartsWith("No XBMC connections found: Welcome to XBMC Remote7.", Phone.Shown[1]);
            Assert.Equal("/Views/Configuration/EditConnectionsView.xaml?add=true", Address);
        }

        [Fact]
        public void AddingAConnectionChecksItsFieldsThenSavesItAndCaches()
        {
            OkTo("Welcome");
            Phone.Start();

            // An empty name, and then a port that is not a number, are each refused with a
            // message, and neither attempt saves anything.
            AddConnection("", "127.0.0.1", "8089");
            Assert.Equal("Please enter a name for this connection.", Phone.Shown.Last());
            AddConnection("den", "127.0.0.1", "eighty");
            Assert.Equal("The port you entered doesn't appear to be a valid port number.", Phone.Shown.Last());
            Assert.Empty(SavedConnections);

            // Only the Xbmc server's own port gives a reachable connection. Saving it also makes
            // it current and starts caching.
            AddConnection("den", "127.0.0.1", Xbmc.Port.ToString());
            var saved = SavedConnections.Single();
            // Comparing two object arrays checks every saved field in one assertion. Username and
            // password stay empty strings.
            Assert.Equal(new object[] { "den", "127.0.0.1", Xbmc.Port, "", "" }, new object[] { saved.Name, saved.IpAddress, saved.Port, saved.Username, saved.Password });
            Assert.Equal(Xbmc.Port, CurrentXbmc.XboxMediaCenter.Port);
            Assert.Contains(Phone.Shown, shown => shown.StartsWith("We're now going to cache all thumbnails"));
        }

        [Fact]
        public void ConnectionsScreenListsEditsAndDeletes()
        {
            StartConnected();
            Phone.Tap("connections");
            // A list row shows as two spaces before its texts, or a greater-than sign and a space
            // when selected, as the Phone host's screen description writes it.
            Assert.Contains("  den 127.0.0.1", Lines);

            Phone.Select("ListBoxConnections", "den");
            Phone.Tap("edit");
            Assert.Contains("TextBoxPort: [" + Xbmc.Port + "]", Lines);
            Phone.Type("TextBoxName", "lounge");
            Phone.Tap("save");
            Assert.Equal("lounge", SavedConnections.Single().Name);

            Phone.Tap("connections");
            Phone.Select("ListBoxConnections", "lounge");
            // No answer is set up for the confirmation yet, so this delete is not confirmed and
            // the connection stays.
            Phone.Tap("delete");
            Assert.Single(SavedConnections);
            OkTo("Are you sure you want to delete Xbox Media Center lounge?");
            Phone.Tap("delete");
            Assert.Empty(SavedConnections);
            Assert.DoesNotContain("  lounge 127.0.0.1", Lines);
        }

        [Fact]
        public void ConnectionsScreenSetsTheStartupConnectionConnectsAndRecaches()
        {
            StartConnected();
            Phone.Tap("connections");
            Phone.Select("ListBoxConnections", "den");
            // Answers for the chain of messages that the startup, connect and recache taps set off
            // are all set up at once.
            OkTo("as your startup connection", "Would you like to connect", "recache", "We're now going", "Fantastic");
            Phone.Tap("startup");
            Assert.Equal("127.0.0.1", PersistentDataStorage.LoadSetting<string>("StartupConnectionIpAddress"));

            // Clearing the current connection first proves that connect sets it again, rather than
            // an old value surviving.
            CurrentXbmc.XboxMediaCenter = null;
            Phone.Tap("connect");
            Assert.Equal(Xbmc.Port, CurrentXbmc.XboxMediaCenter.Port);

            // Counting the messages before the tap lets the next assertions index exactly the two
            // it raises: the confirmation, then the caching notice.
            var shown = Phone.Shown.Count;
            Phone.Tap("recache");
            Assert.Contains("Are you sure you want to recache Xbox Media Center den?", Phone.Shown[shown]);
            Assert.StartsWith("We're now going to cache", Phone.Shown[shown + 1]);
            Assert.True(SavedConnections.Single().FirstTimeCacheComplete);

            // the next start of the app uses the startup connection
            Phone.Close();
            // Cleared again, so that connected after Start can only come from the startup
            // connection.
            CurrentXbmc.XboxMediaCenter = null;
            Phone.Start();
            Assert.Contains("connected", Lines);
        }

        [Fact]
        public void CachingDownloadsEveryThumbnailAsA140x200JpegThenOpensHome()
        {
            // The answer hook is wrapped to copy the screen when the Fantastic message appears,
            // while the caching page is still shown, and then it answers as before.
            string cachingScreen = null;
            var answer = Phone.Answer;
            Phone.Answer = (text, button) =>
            {
                cachingScreen = text.StartsWith("Fantastic") ? Screen : cachingScreen;
                return answer(text, button);
            };
            StartConnected();

            Assert.StartsWith("== /Views/Setup/CacheView.xaml", cachingScreen);
            // Carriage returns are dropped, so the check finds a line that is exactly 0 whatever
            // line endings the screen uses.
            Assert.Contains("\n0\n", cachingScreen.Replace("\r", ""));
            Assert.True(SavedConnections.Single().FirstTimeCacheComplete);
            // The image cache index maps each image Uri to a file name under ImageCache. Filtering
            // by the server's port keeps only this server's thumbnails, of which seven are
            // expected.
            var cache = PersistentDataStorage.LoadFile<System.Collections.Generic.Dictionary<System.Uri, string>>("/ImageCache/ImageCache.dat");
            var thumbnails = cache.Where(entry => entry.Key.Port == Xbmc.Port).ToList();
            Assert.Equal(7, thumbnails.Count);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var thumbnail in thumbnails)
                {
                    using (var file = store.OpenFile("ImageCache/" + thumbnail.Value, System.IO.FileMode.Open))
                    {
                        // Each file must begin with 0xFF 0xD8, the JPEG start-of-image marker. It
                        // is then rewound so the bitmap decodes from the first byte.
                        Assert.Equal(0xFF, file.ReadByte());
                        Assert.Equal(0xD8, file.ReadByte());
                        file.Position = 0;
                        var image = new BitmapImage();
                        image.SetSource(file);
                        Assert.Equal(new[] { 140, 200 }, new[] { image.PixelWidth, image.PixelHeight });
                    }
                }
            }
        }

        [Fact]
        public void CachingAnUnreachableXbmcSaysSoAndOpensConnections()
        {
            OkTo("Welcome");
            Phone.Start();
            // With the server stopped, the connection is still saved, but caching cannot reach it,
            // so the first cache stays incomplete.
            Xbmc.Stop();
            AddConnection("den", "127.0.0.1", Xbmc.Port.ToString());

            Assert.Equal("Unable to connect to Xbox Media Center at 127.0.0.1:" + Xbmc.Port + ". Please check your settings and try again.", Phone.Shown.Last());
            Assert.Equal("/Views/Configuration/ConnectionsView.xaml", Address);
            Assert.False(SavedConnections.Single().FirstTimeCacheComplete);

            // XBMC answers the ping then goes away: caching gets no lists, still ends, and Home finds XBMC back
            Xbmc.Start(Xbmc.Port);
            // Restarting on the same port keeps the saved connection valid. The hook times the
            // stop and the restart to the caching notice and the Fantastic message.
            var answer = Phone.Answer;
            Phone.Answer = (text, button) =>
            {
                if (text.StartsWith("We're now going"))
                {
                    Xbmc.Stop();
                }
                if (text.StartsWith("Fantastic"))
                {
                    Xbmc.Start(Xbmc.Port);
                }
                return answer(text, button);
            };
            OkTo("recache");
            Phone.Select("ListBoxConnections", "den");
            Phone.Tap("recache");
            Assert.Equal("/Views/HomePage.xaml", Address);
            Assert.Contains("connected", Lines);
        }

        [Fact]
        public void HomeOpensTilesOnlyWhenConnectedAndTipsOnce()
        {
            // A cached connection with no startup connection set makes Home open unconnected and
            // show the startup tip.
            PersistentDataStorage.SaveFile(new[] { new XbmcConnection { Name = "den", IpAddress = "127.0.0.1", Port = Xbmc.Port, FirstTimeCacheComplete = true } }, "connections.dat");
            Phone.Start();
            Assert.StartsWith("Did you know you can set an Xbox Media Center connection as your startup connection", Phone.Shown.Last());
            Assert.Contains("not connected", Lines);
            // Every tile is refused while unconnected, so the address stays on Home after each
            // tap.
            foreach (var tile in new[] { "movies", "music", "television", "remote", "now playing" })
            {
                Phone.Tap(tile);
                Assert.Equal("/Views/HomePage.xaml", Address);
            }

            Phone.Close();
            Phone.Start();
            // Phone.Shown is never cleared between the two starts, so a single tip across both
            // proves it is shown only once.
            Assert.Single(Phone.Shown, shown => shown.StartsWith("Did you know"));
        }

        [Fact]
        public void HomeAsksToCacheANewStartupConnectionAndReportsAnUnreachableOne()
        {
            // The startup connection has never been cached, so Home asks to cache it at start.
            PersistentDataStorage.SaveFile(new[] { new XbmcConnection { Name = "den", IpAddress = "127.0.0.1", Port = Xbmc.Port } }, "connections.dat");
            PersistentDataStorage.SaveSetting("StartupConnectionIpAddress", "127.0.0.1");
            OkTo("Cache Required");
            Phone.Start();
            // The expected text keeps its trailing space.
            Assert.Equal("Cache Required: We need to cache Xbox Media Center den before we can access it, would you like to do this now? ", Phone.Shown[1]);
            Assert.StartsWith("We're now going to cache", Phone.Shown[2]);

            Phone.Close();
            // With the server down, the second start cannot reach the startup connection and falls
            // back to the connections page.
            Xbmc.Stop();
            CurrentXbmc.XboxMediaCenter = null;
            Phone.Start();
            Assert.Equal("Unable to connect to Xbox Media Center at 127.0.0.1:" + Xbmc.Port + ". Please check your settings and try again.", Phone.Shown.Last());
            Assert.Equal("/Views/Configuration/ConnectionsView.xaml", Address);
        }

        [Fact]
        public void LeavingKeepsTheConnectionAndReturningRestoresItWithTheTrialNotice()
        {
            StartConnected();
            Phone.Deactivate();
            // Leaving stores the current connection in transient storage under XbmcConnection.
            Assert.Equal(Xbmc.Port, TransientDataStorage.LoadSetting<XbmcConnection>("XbmcConnection").Port);

            // With the current connection cleared, only the transient copy can restore it on
            // return, and the trial notice is the first new message.
            CurrentXbmc.XboxMediaCenter = null;
            var shown = Phone.Shown.Count;
            Phone.Activate();
            Assert.Equal(Xbmc.Port, CurrentXbmc.XboxMediaCenter.Port);
            Assert.StartsWith("Trial Mode", Phone.Shown[shown]);
            Assert.Contains("connected", Lines);
        }
    }
}
