/*
 * Shows one movie: it reads start, end and label from the navigation query and asks for movies
 * sorted by label over that range with the listed fields. The first movie returned becomes the
 * panel's data context. The callback switches to the UI thread before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Navigation;

using XBMCJsonRpcAsync.Media;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Views.Movies
{
    public partial class MovieView
    {
        /// <summary>
        /// Sent as the "fields" parameter; Json.NET maps each one onto Movie by name, so
        /// "plotoutline" fills PlotOutline.
        /// </summary>
        private readonly string[] _allMovieFields =
            new[]
                {
                    "plot",
                    "plotoutline",
                    "genre",
                    "year",
                    "runtime",
                    "rating",
                    "director"
                };

        public MovieView()
        {
            InitializeComponent();

            //Register Lifecycle events for animations
            ApplicationLifeCycleUtils.RegisterLifeCycle();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ApplicationLifeCycleUtils.OnNavigatedTo();

            //The movie at [start, end) of the library sorted by label
            var start = Convert.ToInt32(NavigationContext.QueryString["start"]);
            // A missing key throws KeyNotFoundException and non-numeric text throws
            // FormatException.
            var end = Convert.ToInt32(NavigationContext.QueryString["end"]);
            PageTitle.Text = NavigationContext.QueryString["label"];

            PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            CurrentXbmc.XboxMediaCenter.VideoLibrary.GetMovies(new SortParameters("label", "ascending", start, end), new Dictionary<string, object> { { "fields", _allMovieFields } }, GetMovieCallback);
        }

        private void GetMovieCallback(List<Movie> movies, object userState)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // A failed request (null) or an empty list leaves the previous DataContext, but
                // the progress bar is still toggled off.
                if (movies != null && movies.Count > 0)
                {
                    ContentPanel.DataContext = movies[0];
                }

                //Remove Progress Bar
                PerformanceUtils.ToggleProgressBar(ProgressBarLoadingAsync);
            });
        }
    }
}
