/*
 * Home page that picks the tile images for the current theme and, on each navigation, works out
 * how to get a live connection. With no stored connections, it offers to open the add-connection
 * screen. With no current server, it tries the startup-connection setting, matched by IP address,
 * and pings that server; if the setting is absent, it shows a one-time tip. With a current server
 * already set, it pings that server. PingCallback moves its work onto the UI thread, clears the
 * progress bar and sets _isConnected, which gates every media tile and the now-playing button. A
 * successful ping for an uncached connection offers the cache page, and a failed ping sends the
 * user to the connections screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Data;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views
{
    public partial class HomePage
    {
        /// <summary>
        /// Set only in PingCallback. It stays false until a ping succeeds for a connection whose
        /// first cache is complete, and every navigation handler below checks it.
        /// </summary>
        private bool _isConnected;

        public HomePage()
        {
            InitializeComponent();
            ApplicationLifeCycleUtils.RegisterLifeCycle();
            TrialUtilities.CheckTrialMode();

            // alter to the current theme to get the correct images to draw properly.
            if (ThemeUtils.GetCurrentTheme() == Theme.Dark)
            {
                ImageMovies.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/Movies_Black.png", UriKind.Relative));
                ImageMusic.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/Music_Black.png", UriKind.Relative));
                ImageTelevision.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/TV_Black.png", UriKind.Relative));
                ImageRemote.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/Remote_Black.png", UriKind.Relative));
            }
            else
            {
                ImageMovies.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/Movies_White.png", UriKind.Relative));
                ImageMusic.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/Music_White.png", UriKind.Relative));
                ImageTelevision.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/TV_White.png", UriKind.Relative));
                ImageRemote.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/Remote_White.png", UriKind.Relative));
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // do we have any connections set
            List<XbmcConnection> allConnections = PersistentDataStorage.GetXbmcConnections();
            // If the user cancels this prompt, the method ends without pinging, so _isConnected
            // stays false and the tiles do nothing.
            if (allConnections.Count <= 0)
            {
                if (MessageBox.Show("Welcome to XBMC Remote7. To use XBMC Remote7 you need to set up an Xbox Media Center connection via the slide up menu. Would you like to be taken to the new connection screen now?", "No XBMC connections found", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    NavigationService.Navigate(new Uri("/Views/Configuration/EditConnectionsView.xaml?add=true", UriKind.Relative));
                    return; // navigating away anyway so don't want to continue
                }
            }
            else if (CurrentXbmc.XboxMediaCenter == null)
            {
                // Setting for a startup connection?
                var startupConnectionIpAddress = PersistentDataStorage.LoadSetting<string>("StartupConnectionIpAddress");
                // A null value means no startup connection has been saved.
                if (startupConnectionIpAddress != null)
                {
                    // Each stored connection with the startup IP address creates a server object
                    // and pings it, so with duplicates the last one becomes current. With no
                    // match, CurrentXbmc.XboxMediaCenter stays null and no ping is sent. Each
                    // progress-bar toggle here is paired with one in PingCallback.
                    foreach (var xbmcConnection in allConnections.Where(xbmcConnection => string.Equals(xbmcConnection.IpAddress, startupConnectionIpAddress)))
                    {
                        CurrentXbmc.XboxMediaCenter = new XBMCJsonRpcAsync.XboxMediaCenter(xbmcConnection.IpAddress, xbmcConnection.Port, xbmcConnection.Username, xbmcConnection.Password);

                        PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
                        CurrentXbmc.XboxMediaCenter.Ping(PingCallback, null); // await callback to clear progress bar and navigate
                    }
                }
                // Do we want to introduce the startup connection option?
                else if (PersistentDataStorage.LoadSetting<String>("TipStartUpConnection") == null)
                {
                    // Shown only while the "TipStartUpConnection" setting is null. Saving
                    // "dismissed" below makes the tip appear only once.
                    MessageBox.Show(
                        "Did you know you can set an Xbox Media Center connection as your startup connection via the connections screen? A startup connection is loaded automatically on startup.");
                    PersistentDataStorage.SaveSetting("TipStartUpConnection", "dismissed");

                    return; // continue without connection in place. Saves a ping we know will report a blank host
                }
            }
            else
            {
                // we have a connection ready to go, so let's use it
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
                // A server already chosen, for example by the cache or connections flow, is pinged
                // again each time this page is shown.
                CurrentXbmc.XboxMediaCenter.Ping(PingCallback, null); // await callback to clear progress bar and navigate
            }
        }
        /// <summary>
        /// The ping completes through this callback and the code touches UI elements, so all the
        /// work is queued through Dispatcher.BeginInvoke.
        /// </summary>
        public void PingCallback(PingResponse pingResponse, object userState)
        {
            Dispatcher.BeginInvoke(() =>
            {
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
                // A null response counts the same as a failed pong.
                if (pingResponse != null && pingResponse.Pong)
                {
                    // The stored list is read fresh and matched on the current server's IP
                    // address, so FirstTimeCacheComplete reflects the latest save, such as the
                    // false set by EditConnectionsView. If no stored connection matches,
                    // _isConnected is left unchanged.
                    foreach (var xbmcConnection in PersistentDataStorage.GetXbmcConnections().Where(xbmcConnection => String.Equals(CurrentXbmc.XboxMediaCenter.IpAddress, xbmcConnection.IpAddress)))
                    {
                        if (!xbmcConnection.FirstTimeCacheComplete)
                        {
                            _isConnected = false;
                            // Cancelling keeps the user on this page with _isConnected false, so
                            // the tiles stay inactive.
                            if (MessageBox.Show(string.Format("We need to cache Xbox Media Center {0} before we can access it, would you like to do this now? ", xbmcConnection.Name),"Cache Required", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                NavigationService.Navigate(new Uri("/Views/Setup/CacheView.xaml", UriKind.Relative));
                            }
                        }
                        else
                        {
                            _isConnected = true;
                            // The status text is set only here; no code on this page sets it back
                            // when a later ping fails.
                            TextBlockConnectionStatus.Text = "connected";
                        }
                    }
                }
                else
                {
                    _isConnected = false;
                    // still on the home page
                    if (NavigationService.CurrentSource == new Uri("/Views/HomePage.xaml", UriKind.Relative))
                    {
                        MessageBox.Show(string.Format("Unable to connect to Xbox Media Center at {0}:{1}. Please check your settings and try again.", CurrentXbmc.XboxMediaCenter.IpAddress, CurrentXbmc.XboxMediaCenter.Port));
                        NavigationService.Navigate(new Uri("/Views/Configuration/ConnectionsView.xaml", UriKind.Relative));
                    }
                }
            });
        }

        #region Event Handlers

        private void ApplicationBarIconConnectionsClick(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/Configuration/ConnectionsView.xaml", UriKind.Relative));
        }
        private void ApplicationBarIconSettingsClick(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/Configuration/SettingsView.xaml", UriKind.Relative));
        }
        /// <summary>
        /// The now-playing button, like the tiles below, does nothing until a ping has marked the
        /// connection as usable.
        /// </summary>
        private void ApplicationBarIconButtonNowPlayingClick(object sender, EventArgs e)
        {
            if (_isConnected)
            {
                NavigationService.Navigate(new Uri("/Views/Control/NowPlayingView.xaml", UriKind.Relative));
            }
        }
        #endregion

        #region Media Tile Navigation
        // called when movie tile is tapped
        private void StackPanelMoviesMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each media tile navigates only when _isConnected is true; otherwise the tap is
            // ignored without a message.
            if (_isConnected)
            {
                NavigationService.Navigate(new Uri("/Views/Movies/MovieBrowserByName.xaml", UriKind.Relative));
            }
        }
        // called when music tile is tapped
        private void StackPanelMusicMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isConnected)
            {
                NavigationService.Navigate(new Uri("/Views/Music/MusicBrowserByArtist.xaml", UriKind.Relative));
            }
        }
        // called when television tile is tapped
        private void StackPanelTelevisionMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isConnected)
            {
                NavigationService.Navigate(new Uri("/Views/Television/TvshowBrowserByName.xaml", UriKind.Relative));
            }
        }
        // called when remote tile is tapped
        private void StackPanelRemoteMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isConnected)
            {
                NavigationService.Navigate(new Uri("/Views/Control/VirtualRemoteView.xaml", UriKind.Relative));
            }
        }
        #endregion
    }
}
