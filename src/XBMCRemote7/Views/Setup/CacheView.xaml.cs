/*
 * Runs the first-time thumbnail caching for the current Xbox Media Center connection. On
 * navigation the page pings the server. On success it subscribes to the cache manager's
 * queue-depth event and requests movies and then TV shows, queuing each thumbnail with forced
 * re-caching. Each depth change updates the on-screen count. At zero, matching connections are
 * marked as having finished their first cache, the connection list is saved and the user is sent
 * home. A failed ping sends the user to the connections page, and leaving the page removes the
 * depth handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using XBMCJsonRpcAsync.Communication;
using XBMCJsonRpcAsync.Data;
using XBMCRemote7.Performance.Cache;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Setup
{
    public partial class CacheView : PhoneApplicationPage
    {
        /// <summary>
        /// Static count of the thumbnails queued by this run. It is reset on each successful ping
        /// and used only to finish at once when there is nothing to cache.
        /// </summary>
        private static int _numberOfItemsToCache;

        public CacheView()
        {
            InitializeComponent();
            ApplicationLifeCycleUtils.RegisterLifeCycle();
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ApplicationLifeCycleUtils.OnNavigatedTo();

            //Select the appropriate theme.
            if (ThemeUtils.GetCurrentTheme() == Theme.Dark)
            {
                ImageCache.Source = new BitmapImage(new Uri("/XBMCRemote7;component/Images/Cache_Black.png", UriKind.Relative));
            }
            else
            {
                ImageCache.Source = new BitmapImage(new Uri("/XBMCRemote7;component/Images/Cache_White.png", UriKind.Relative));
            }

            //Test the connection and display a loop until successful (Taking them back to connection config if not).
            PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            // The progress bar toggled just above is toggled back in PingCallback, so the two
            // calls must stay paired.
            CurrentXbmc.XboxMediaCenter.Ping(PingCallback);
        }
        /// <summary>
        /// The static event would otherwise keep calling into this page after it is left; downloads
        /// already queued in ImageCacheManager keep running either way.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            //Caching starts again when the page is navigated to
            ImageCacheManager.QueueDepthChangedEvent -= ImageCacheCacheDepthChanged;
        }
        /// <summary>
        /// Marshals to the page Dispatcher because it updates controls, shows dialogs and
        /// navigates.
        /// </summary>
        public void PingCallback(PingResponse pingResponse, object userState)
        {
            Dispatcher.BeginInvoke(() =>
            {
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);

                if (pingResponse != null && pingResponse.Pong)
                {
                    TextBlockCacheDescription.Text = "Sorry for the wait, just incase you're wondering why we cache images, here are some reasons:\n\nFaster load times - It's quicker to load images from disk than over the network.\n\nBetter performance - During caching images are resized so they're only as big as they need to be.\n\nLower memory usage - Smaller images mean a smaller memory footprint. This allows us to use that extra memory for other cool things.";
                    MessageBox.Show("We're now going to cache all thumbnails from your Xbox Media Center library. This may take a few minutes.");
                    //Display the alert to start caching images, grab the cache depth value and display it. If this gets to zero we'll notify the user and take them home. Nice.

                    _numberOfItemsToCache = 0;
                    // Subscribed before any item is queued, so no depth change from this run is
                    // missed.
                    ImageCacheManager.QueueDepthChangedEvent += ImageCacheCacheDepthChanged;
                    //Get all movies then tv shows and cache their images at 140x200
                    CurrentXbmc.XboxMediaCenter.VideoLibrary.GetMovies(null, null, GetMoviesCallback);
                }
                else
                {
                    MessageBox.Show(string.Format("Unable to connect to Xbox Media Center at {0}:{1}. Please check your settings and try again.", CurrentXbmc.XboxMediaCenter.IpAddress, CurrentXbmc.XboxMediaCenter.Port));
                    NavigationService.Navigate(new Uri("/Views/Configuration/ConnectionsView.xaml", UriKind.Relative));
                }
            });
        }
        //Called whenever the cache queue depth changes
        private void ImageCacheCacheDepthChanged(int cacheDepth)
        {
            //Stop listening at the first empty queue so that the completion runs once
            if (cacheDepth <= 0)
            {
                ImageCacheManager.QueueDepthChangedEvent -= ImageCacheCacheDepthChanged;
            }
            // Depth changes can arrive on non-UI threads, so the text update and the completion
            // steps run on the Dispatcher.
            Dispatcher.BeginInvoke(()=>
                                       {
                                           TextBlockCacheDepth.Text = cacheDepth.ToString();
                                           if (cacheDepth <= 0)
                                           {
                                               //All done. Mark this connection as synced
                                               List<XbmcConnection> xbmcConnections = PersistentDataStorage.GetXbmcConnections();
                                               // Matches on IP address only, so every saved
                                               // connection with that address is marked.
                                               var matchingConnections = from connection in xbmcConnections
                                                                         where connection.IpAddress == CurrentXbmc.XboxMediaCenter.IpAddress
                                                                         select connection;
                                               foreach (var xbmcConnection in matchingConnections)
                                               {
                                                   xbmcConnection.FirstTimeCacheComplete = true;
                                                   // The list is saved inside the loop, once for each
                                                   // matching connection.
                                                   PersistentDataStorage.SaveFile(xbmcConnections, PersistentDataStorage.ConnectionsFileName);
                                               }

                                               MessageBox.Show("Fantastic, all thumbnails have now been cached. Enjoy!");
                                               // Removing the handler again does nothing if it was
                                               // already removed above.
                                               ImageCacheManager.QueueDepthChangedEvent -= ImageCacheCacheDepthChanged;
                                               NavigationService.Navigate(new Uri("/Views/HomePage.xaml", UriKind.Relative));
                                           }
                                       });
        }

        /// <summary>
        /// Queues album art at 128x128 and then continues with movies. Unlike the movie and TV show
        /// counts, every album is counted, whether or not it has a thumbnail.
        /// </summary>
        private void GetAlbumsCallback(List<XBMCJsonRpcAsync.Media.Album> albums, object userstate)
        {
            //For each album, get the thumbnail url and cache it
            foreach (var album in albums)
            {
                if (!string.IsNullOrEmpty(album.Thumbnail))
                {
                    ImageCacheManager.QueueImageForCaching(XBMCJsonRpcAsync.Utilities.XbmcUtilities.MakeXbmcImageUri(CurrentXbmc.XboxMediaCenter.IpAddress, CurrentXbmc.XboxMediaCenter.Port, album.Thumbnail), 128, 128, true);
                }
            }

            _numberOfItemsToCache += albums.Count;

            CurrentXbmc.XboxMediaCenter.VideoLibrary.GetMovies(null, null, GetMoviesCallback);
        }
        /// <summary>
        /// Forced caching downloads thumbnails again even when they are already cached, so all of
        /// them are re-encoded at 140x200.
        /// </summary>
        private void GetMoviesCallback(List<XBMCJsonRpcAsync.Media.Movie> movies, object userstate)
        {
            //No list when the request failed: cache none
            movies = movies ?? new List<XBMCJsonRpcAsync.Media.Movie>();
            //For each movie, get the thumbnail url and cache it
            foreach (var movie in movies)
            {
                if (!string.IsNullOrEmpty(movie.Thumbnail))
                {
                    ImageCacheManager.QueueImageForCaching(XBMCJsonRpcAsync.Utilities.XbmcUtilities.MakeXbmcImageUri(CurrentXbmc.XboxMediaCenter.IpAddress, CurrentXbmc.XboxMediaCenter.Port, movie.Thumbnail), 140, 200, true);
                }
            }

            // Only movies with a thumbnail are counted, which matches the items queued above.
            _numberOfItemsToCache += movies.Count(movie => !string.IsNullOrEmpty(movie.Thumbnail));

            // Chains the TV show request so that both libraries are queued one after the other.
            CurrentXbmc.XboxMediaCenter.VideoLibrary.GetTvShows(null, null, GetTvShowsCallback);
        }
        private void GetTvShowsCallback(List<XBMCJsonRpcAsync.Media.TvShow> tvShows, object userstate)
        {
            //No list when the request failed: cache none
            tvShows = tvShows ?? new List<XBMCJsonRpcAsync.Media.TvShow>();
            //For each tv show, get the thumbnail url and cache it
            foreach (var tvShow in tvShows)
            {
                if (!string.IsNullOrEmpty(tvShow.Thumbnail))
                {
                    ImageCacheManager.QueueImageForCaching(XBMCJsonRpcAsync.Utilities.XbmcUtilities.MakeXbmcImageUri(CurrentXbmc.XboxMediaCenter.IpAddress, CurrentXbmc.XboxMediaCenter.Port, tvShow.Thumbnail), 140, 200, true);
                }
            }

            _numberOfItemsToCache += tvShows.Count(tvShow => !string.IsNullOrEmpty(tvShow.Thumbnail));

            // When nothing was added to the queue, completion is triggered directly with a depth
            // of zero. Example: 0 movies and 0 shows with thumbnails give a count of 0, and the
            // page finishes at once.
            if (_numberOfItemsToCache <= 0)
            {
                ImageCacheCacheDepthChanged(0);
            }
        }
    }
}
