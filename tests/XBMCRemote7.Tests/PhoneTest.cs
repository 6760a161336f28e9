using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using PhoneHost;
using XbmcStandIn;
using XBMCRemote7.Utilities;
using Xunit;

namespace XBMCRemote7.Tests
{
    // a fresh phone running the app against the XBMC stand-in on a free loopback port
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// Found once, for all tests.
        /// </summary>
        public static readonly string LibraryPath = FindLibrary();

        protected XbmcServer Xbmc;
        protected readonly Phone Phone = new Phone(TimeSpan.FromMilliseconds(300));
        private readonly List<string> _okTo = new List<string>();

        static PhoneTest()
        {
            // the test's thread waits as the phone's UI thread: keep enough pool threads for the network
            System.Threading.ThreadPool.SetMinThreads(16, 16);
        }

        protected PhoneTest(string user = null, string password = null)
        {
            Xbmc = new XbmcServer(LibraryPath, user, password);
            Xbmc.Start(0);
            // Wiped so that no setting or file carries over from an earlier test.
            Phone.Wipe();
            // The current connection is static and would outlive a test.
            CurrentXbmc.XboxMediaCenter = null;
            // the user answers OK to the message boxes that hold one of these texts, else Cancel
            Phone.Answer = (text, button) => _okTo.Any(text.Contains) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }

        public void Dispose()
        {
            Xbmc.Dispose();
            Assert.Empty(Phone.Errors);
        }

        private static string FindLibrary()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the output folder to the solution folder. With no solution file above
            // it, Parent ends up null and the loop throws.
            while (!File.Exists(Path.Combine(directory.FullName, "XBMCRemote7.sln")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "stubs", "XbmcServer", "library.json");
        }

        // the stand-in answers from the sample library so changed, beside its images and broken.png, which is no image
        protected void UseLibrary(Action<JObject> change)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var image in Directory.GetFiles(Path.GetDirectoryName(LibraryPath), "*.png"))
            {
                File.Copy(image, Path.Combine(folder, Path.GetFileName(image)));
            }
            File.WriteAllText(Path.Combine(folder, "broken.png"), "not an image");
            var library = JObject.Parse(File.ReadAllText(LibraryPath));
            change(library);
            File.WriteAllText(Path.Combine(folder, "library.json"), library.ToString());
            Xbmc.Dispose();
            Xbmc = new XbmcServer(Path.Combine(folder, "library.json"));
            Xbmc.Start(0);
        }

        protected void OkTo(params string[] texts)
        {
            // Replaces the earlier texts rather than adding to them.
            _okTo.Clear();
            _okTo.AddRange(texts);
        }

        protected string Screen
        {
            get { return Phone.Screen(); }
        }

        protected string[] Lines
        {
            get { return Screen.Split(Environment.NewLine); }
        }

        protected string Address
        {
            // The page address, including its query string.
            get { return Phone.App.RootFrame.CurrentSource.OriginalString; }
        }

        protected List<XbmcConnection> SavedConnections
        {
            get { return PersistentDataStorage.GetXbmcConnections(); }
        }

        // on the new-connection screen: fills it in and saves
        protected void AddConnection(string name, string ipAddress, string port, string username = "", string password = "")
        {
            Phone.Type("TextBoxName", name);
            Phone.Type("TextBoxIpAddress", ipAddress);
            Phone.Type("TextBoxPort", port);
            Phone.Type("TextBoxUsername", username);
            Phone.Type("TextBoxPassword", password);
            Phone.Tap("save");
        }

        // as a new user: the first start, a connection to the stand-in added and cached, then Home
        protected void StartConnected()
        {
            // The welcome, the caching notice and the message that caching is done.
            OkTo("Welcome", "We're now going to cache", "Fantastic");
            Phone.Start();
            AddConnection("den", "127.0.0.1", Xbmc.Port.ToString());
            Assert.Equal("/Views/HomePage.xaml", Address);
            Assert.Contains("connected", Lines);
        }
    }
}
