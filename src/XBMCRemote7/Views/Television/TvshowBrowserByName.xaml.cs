/*
 * Lists the server's TV shows for browsing by name and opens the page of the show the user picks.
 * The first navigation to a page instance requests all shows sorted by label, including their
 * plot, and shows the progress bar until the callback arrives. The result is wrapped for grouping
 * by label and bound to the long list selector. Picking a show navigates to the show view with its
 * id, fanart and escaped label in the query string, then clears the selection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using XBMCJsonRpcAsync.Library;
using XBMCJsonRpcAsync.Media;
using XBMCRemote7.Utilities;
using XBMCRemote7.LongListHelpers;

namespace XBMCRemote7.Views.Television
{
    public partial class TvshowBrowserByName : PhoneApplicationPage
    {
        /// <summary>
        /// Becomes false after the first request and stays false for the life of this page
        /// instance, so returning to the page reuses the loaded list instead of requesting it
        /// again.
        /// </summary>
        private bool _firstRequest = true;
        public TvshowBrowserByName()
        {
            InitializeComponent();
            ApplicationLifeCycleUtils.RegisterLifeCycle();
            if (ThemeUtils.GetCurrentTheme() == Theme.Dark)
            {
                ImageTelevision.Source = new BitmapImage(new Uri("/XBMCRemote7;component/Images/TV_Black.png", UriKind.Relative));
            }
            else
            {
                ImageTelevision.Source = new BitmapImage(new Uri("/XBMCRemote7;component/Images/TV_White.png", UriKind.Relative));
            }
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ApplicationLifeCycleUtils.OnNavigatedTo();
            
            //If this is the first request we should grab television shows from Xbox Media Center
            if (_firstRequest)
            {
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
                // Requests the plot field besides the defaults, sorted by label.
                CurrentXbmc.XboxMediaCenter.VideoLibrary.GetTvShows(new SortParameters("label"), new Dictionary<string, object>
                                                                                                                    {
                                                                                                                        { "fields", new[] {"plot"}}
                                                                                                                    }, GetTvShowsCallback);
                _firstRequest = false;
            }
        }


        private void GetTvShowsCallback(List<TvShow> tvshows, object userstate)
        {
            // The result is applied on the Dispatcher because it sets control properties.
            Dispatcher.BeginInvoke(()=>
                                       {
                                           // A null list leaves the selector empty, but the
                                           // progress bar is still toggled off below.
                                           if (tvshows != null)
                                           {
                                               //Wrap it in the long list items by label wrapper
                                               MediaItemsByLabel<TvShow> mediaItemsByLabel = new MediaItemsByLabel<TvShow>(tvshows);
                                               LongListSelectorTvShows.ItemsSource = mediaItemsByLabel;
                                           }
                                           PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);

                                       });


        }

        private void LongListSelectorTvShowsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If selected item is null (no selection) do nothing
            if (LongListSelectorTvShows.SelectedItem == null)
                return;

            // Only TvShow items navigate; any other selection is simply cleared.
            if (LongListSelectorTvShows.SelectedItem as TvShow != null)
            {
                var tvshow = LongListSelectorTvShows.SelectedItem as TvShow;
                // The label is escaped so that characters such as & cannot break the query string;
                // "Law & Order" becomes "Law%20%26%20Order". A null label gives an empty value.
                var tvShowLabel = tvshow.Label == null ? null : Uri.EscapeDataString(tvshow.Label);

                // After navigating, the selection is cleared so that tapping the same show again
                // raises SelectionChanged. The clearing itself raises the event once more with no
                // item, which the null check above ignores.
                NavigationService.Navigate(new Uri(string.Format("/Views/Television/TvShowView.xaml?tvShowId={0}&tvShowFanart={1}&tvShowLabel={2}", tvshow.Id, tvshow.Fanart, tvShowLabel), UriKind.Relative));
            }
            // Reset selected item to null (no selection)
            LongListSelectorTvShows.SelectedItem = null;
        }
    }
}
