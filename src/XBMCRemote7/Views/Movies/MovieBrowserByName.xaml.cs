/*
 * Lists the XBMC movie library grouped by label, lets the user open a movie's detail page, and
 * lets the user start playback from a thumbnail. The library is requested once per page instance,
 * sorted by label ascending with the plot outline field. The callback groups the movies for the
 * LongListSelector and keeps the flat list. A selection navigates to MovieView with the movie's
 * position in that flat list and its escaped label. A thumbnail tap instead starts playback and
 * sets a flag so the selection change that follows does not navigate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

using Microsoft.Phone.Controls;
using XBMCJsonRpcAsync.Data;

using XBMCJsonRpcAsync.Media;
using XBMCRemote7.LongListHelpers;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Movies
{
    public partial class MovieBrowserByName
    {
        private List<Movie> _allMovies;

        /// <summary>
        /// Set to false after the first request, so returning to this page instance keeps the
        /// loaded list instead of requesting it again.
        /// </summary>
        private bool _firstRequest = true;
        /// <summary>
        /// Set by a thumbnail tap and cleared after the next selection change that has a selected
        /// item, so a tap suppresses navigation exactly once.
        /// </summary>
        private bool _blockSelectionChanged;

        public MovieBrowserByName()
        {
            InitializeComponent();

            //Register Lifecycle events for animations
            ApplicationLifeCycleUtils.RegisterLifeCycle();

            //Set the view to light or dark mode if it is
            if (ThemeUtils.GetCurrentTheme() == Theme.Dark)
            {
                ImageMovies.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/Movies_Black.png", UriKind.Relative));
            }
            else
            {
                ImageMovies.Source = new BitmapImage(new Uri(@"/XBMCRemote7;component/Images/Movies_White.png", UriKind.Relative));
            }
        }

        #region Navigation

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //Set the view to light or dark mode if it is
            ApplicationLifeCycleUtils.OnNavigatedTo();

            if (_firstRequest)
            {
                //Toggle Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);

                //Define All properties of Movie we are interested in
                var properties = new [] { "plotoutline" };
                CurrentXbmc.XboxMediaCenter.VideoLibrary.GetMovies(new SortParameters("label", "ascending"), new Dictionary<string, object> { { "fields", properties }  }, GetMoviesCallback);

                //Turn off first Request
                _firstRequest = false;
            }
        }

        #endregion

        /// <summary>
        /// The progress bar is toggled back even when movies is null, keeping it paired with the
        /// toggle made before the request.
        /// </summary>
        private void GetMoviesCallback(List<Movie> movies, object userState)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                if (movies != null)
                {
                    _allMovies = movies;

                    // The flat list is kept in _allMovies because selection looks up positions in
                    // it, not in the grouped view.
                    var groupedByLabel = new MediaItemsByLabel<Movie>(_allMovies);

                    this.LongListSelectorMovies.ItemsSource = groupedByLabel;
                }

                //Remove Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }

        private void MoviesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again; this null check makes
            // that second call do nothing.
            if (LongListSelectorMovies.SelectedItem != null)
            {
                if (!_blockSelectionChanged)
                {
                    var selectedMovie = LongListSelectorMovies.SelectedItem as Movie;
                    foreach (var movie in _allMovies)
                    {
                        if (selectedMovie != null && movie.Id == selectedMovie.Id)
                        {
                            // start is the movie's index in the sorted list and end is one past
                            // it, so a movie at index 4 navigates with start=4&end=5.
                            var start = _allMovies.IndexOf(movie);
                            var end = start + 1;

                            NavigationService.Navigate(
                                new Uri(string.Format(@"/Views/Movies/MovieView.xaml?start={0}&end={1}&label={2}", start, end, Uri.EscapeDataString(movie.Label)),
                                            UriKind.Relative));
                        }
                    }
                }

                //Revert SelectedItem to Null
                LongListSelectorMovies.SelectedItem = null;
                _blockSelectionChanged = false;
            }
        }

        #region Play Click Events

        private void GridMovieThumbnailMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is raised before playback starts, so the selection change this tap may
            // cause is skipped instead of opening the detail page.
            _blockSelectionChanged = true;

            if (sender != null)
            {
                var grid = (Grid)sender;

                var eventContext = grid.DataContext as Movie;
                if (eventContext != null)
                {
                    //Toggle Progress Bar
                    PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);

                    CurrentXbmc.XboxMediaCenter.Control.PlayMovie(eventContext.Id, PlayMovieCallback);
                }
            }

            // Marking the event handled keeps the tap on the thumbnail grid from being processed
            // further as a normal press.
            e.Handled = true;
        }

        /// <summary>
        /// The progress bar is toggled back whatever the result, pairing with the toggle made
        /// before PlayMovie.
        /// </summary>
        private void PlayMovieCallback(CommandSuccessful xbmcresult, object userstate)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                //Toggle Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }
        #endregion


    }
}
